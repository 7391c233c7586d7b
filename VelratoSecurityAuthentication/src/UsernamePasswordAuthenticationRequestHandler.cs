/*
 * Handles a username/password request by passing it to the IAuthenticationManagementService
 * registered with the service locator. It returns that service's bool result boxed as an object.
 */
namespace Velrato.Security.Authentication
{
  using Velrato.Core.Interfaces;
  using Velrato.Security.Interfaces;

  public class UsernamePasswordAuthenticationRequestHandler : RequestHandler<UsernamePasswordAuthenticationRequest>
  {
    protected override object OnProcessRequest( UsernamePasswordAuthenticationRequest request, IServiceLocatorService serviceLocator )
    {
      return serviceLocator.GetRegisteredService<IAuthenticationManagementService>()
        .Authenticate( request );
    }
  }
}
