/*
 * Client-side entry point that hashes the plain password, sends a username/password request
 * through the remote engine, and returns the engine's reply cast to bool.
 */
namespace Velrato.Security.Authentication
{
  using System;
  using System.Text;
  using System.Security.Cryptography;
  using Velrato.Core.Interfaces;
  using Velrato.Core.Internal;
  using Velrato.Services;
  using Velrato.Services.Interfaces;
  using Velrato.Security.UserPassword.Interfaces;

  public class UsernamePasswordAuthenticationRequestService : Service, IUsernamePasswordAuthenticationService
  {
    /// <summary>
    /// One MD5 instance is reused for every call to Authenticate.
    /// </summary>
    readonly MD5 md5algo = MD5.Create();

    /// <summary>
    /// Must be set before Authenticate is called, because Authenticate dereferences it.
    /// </summary>
    [ServiceRequest]
    public IRequestRemoteHandlerEngineLocatorService RequestRemoteHandlerEngineLocatorService { get; set; }

    #region IUsernamePasswordAuthenticationService

    public bool Authenticate( string id, string password )
    {
      // The hash is MD5 over the UTF-8 bytes of the password, Base64-encoded, so stored
      // PasswordMd5Hash values only match if they were built the same way. The cast throws if the
      // engine returns anything but a bool.
      return ( bool )RequestRemoteHandlerEngineLocatorService.GetRemoteEngine().Process
        (
          new UsernamePasswordAuthenticationRequest()
          {
            Username = id,
            PasswordMD5Hash = Convert.ToBase64String(
              md5algo.ComputeHash(
                Encoding.UTF8.GetBytes( password ) ) )
          }
        );
    }

    #endregion
  }
}
