/*
 * Tries each authenticator in Authenticators in collection order and keeps the first identity that
 * reports itself authenticated. That identity is exposed as the current identity until the next
 * call to Authenticate.
 */
namespace Velrato.Security.Authentication
{
  using System;
  using System.Collections.ObjectModel;
  using Velrato.Diagnostics.Interfaces;
  using Velrato.Services.Interfaces;
  using Velrato.Security.Interfaces;

  public class AuthenticationManagementService : Service, IAuthenticationManagementService
  {
    public ObservableCollection<IAuthenticator> Authenticators { get; set; }

    #region Public Interface

    public IIdentitity CurrentIdentity { get; private set; }

    #endregion

    #region Constructors & Destructors

    public AuthenticationManagementService()
    {
      this.Authenticators = new ObservableCollection<IAuthenticator>();
    }

    #endregion

    #region IAuthenticationManagementService

    public bool Authenticate( DoAuthenticationRequest request )
    {
      // Clears the previous identity first, so a failed attempt logs the service out instead of
      // keeping an earlier login.
      this.CurrentIdentity = null;
      foreach( IAuthenticator authenticator in this.Authenticators )
      {
        IIdentitity result = null;

        try
        {
          result = authenticator.Authenticate( request );
        }
        catch( Exception e )
        {
          // An authenticator that throws is logged and treated like one that returned null, so the
          // loop moves on to the next one.
          Logger.WriteDebug( "authenticator returns:" + e.Message );
          result = null;
        }

        // First match wins: if two authenticators would both accept, only the earlier one supplies
        // the identity. An empty Authenticators collection leaves CurrentIdentity null and returns
        // false.
        if( result != null && result.IsAuthenticated )
        {
          CurrentIdentity = result;
          break;
        }
      }
      return IsAuthenticated();
    }

    public bool IsAuthenticated()
    {
      return CurrentIdentity != null && CurrentIdentity.IsAuthenticated;
    }

    public IIdentitity GetIdentity()
    {
      return CurrentIdentity;
    }

    #endregion
  }
}
