/*
 * Accepts every request whatever it contains: Authenticate and IsAuthenticated always return true,
 * and GetIdentity hands back a user that is always authenticated.
 */
namespace Velrato.Security.Authentication
{
  using Velrato.Services.Interfaces;
  using Velrato.Security.Interfaces;

  public class DummyAuthenticationManagementService : Service, IAuthenticationManagementService
  {
    #region IAuthenticationManagementService

    public bool Authenticate( DoAuthenticationRequest request )
    {
      return true;
    }

    public bool IsAuthenticated()
    {
      return true;
    }

    public IIdentitity GetIdentity()
    {
      // A new DummyUser is built on every call, and its Id is left null.
      return new DummyUser();
    }

    #endregion
  }

  public class DummyUser : IIdentitity
  {
    public bool IsAuthenticated { get { return true; } }

    #region IIdentifiable

    public string Id { get; set; }

    #endregion
  }
}
