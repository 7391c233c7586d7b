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

      if( !args.ContainsKey( "PasswordMD5Hash" ) || !args.ContainsKey( "Username" ) )
        return null;

      string pawsswordHash = args[ "PasswordMD5Hash" ].ToString();
      string id = args[ "Username" ].ToString();

      AuthenticatedUser user =
        this.Users.Where( u => string.Equals( u.Id, id ) && u.PasswordMd5Hash == pawsswordHash )
        .Select( u => new AuthenticatedUser() { Id = u.Id } ).SingleOrDefault();
      return user;
    }

    #endregion

    class AuthenticatedUser : User, IIdentitity
    {
      public bool IsAuthenticated { get { return true; } }

      public AuthenticatedUser() { }
    }
  }
}
