/*
 * Checks a request's username and password hash against the in-memory Users list. On an exact
 * match it returns a new authenticated identity that carries only the matched Id.
 */
namespace Velrato.Security.Authentication
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Velrato.Security.Interfaces;
  using Utils;

  public class UsernamePasswordAuthenticator : IAuthenticator
  {
    public ObservableCollection<User> Users { get; set; }

    #region public

    public UsernamePasswordAuthenticator()
    {
      this.Users = new ObservableCollection<User>();
    }

    public IIdentitity Authenticate( DoAuthenticationRequest request )
    {
      IDictionary<string, object> args = request.AuthenticationArguments;

      // A request missing either field yields null, which AuthenticationManagementService treats
      // as a rejection.
      if( !args.ContainsKey( UsernamePasswordAuthenticationRequest.PASSWORD_MD5_HASH_FIELD ) || !args.ContainsKey( UsernamePasswordAuthenticationRequest.USERNAME_FIELD ) )
        return null;

      string passwordHash = args[ UsernamePasswordAuthenticationRequest.PASSWORD_MD5_HASH_FIELD ].ToString();
      string id = args[ UsernamePasswordAuthenticationRequest.USERNAME_FIELD ].ToString();

      // Both comparisons are ordinal and case-sensitive. SingleOrDefault returns null when no user
      // matches. It throws when two users share the same Id and hash, and the manager then logs
      // that as a failed authenticator.
      return
        this.Users.Where( u => string.Equals( u.Id, id ) && u.PasswordMd5Hash == passwordHash )
        .Select( u => new AuthenticatedUser() { Id = u.Id } ).SingleOrDefault();
    }

    #endregion

    /// <summary>
    /// Identity returned on success; IsAuthenticated is always true.
    /// </summary>
    class AuthenticatedUser : User, IIdentitity
    {
      public bool IsAuthenticated { get { return true; } }

      public AuthenticatedUser() { }
    }
  }
}
