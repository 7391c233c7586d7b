/*
 * Contract for one credential check: return an identity, or null to reject the request.
 */
using Velrato.Security.Interfaces;
namespace Velrato.Security.Authentication
{
  public interface IAuthenticator
  {
    IIdentitity Authenticate( DoAuthenticationRequest request );
  }
}
