/*
 * Request that carries a username and a password hash as two named entries in
 * AuthenticationArguments. Both entries are created empty when the object is constructed.
 */
namespace Velrato.Security.Authentication
{
  using System;
  using System.Collections.Generic;
  using Velrato.Security.Interfaces;

  /// <summary>
  /// Serializable because the service hands this request to the Process method of a remote engine.
  /// </summary>
  [Serializable]
  public class UsernamePasswordAuthenticationRequest : DoAuthenticationRequest
  {
    public const string PASSWORD_MD5_HASH_FIELD = "PasswordMD5Hash";
    public const string USERNAME_FIELD = "Username";

    /// <summary>
    /// Both getters call ToString on the stored entry, so they throw if that entry was set to null.
    /// Until set, they return the empty strings seeded by the constructor.
    /// </summary>
    public string Username { get { return this.AuthenticationArguments[ USERNAME_FIELD ].ToString(); } set { this.AuthenticationArguments[ USERNAME_FIELD ] = value; } }
    public string PasswordMD5Hash { get { return this.AuthenticationArguments[ PASSWORD_MD5_HASH_FIELD ].ToString(); } set { this.AuthenticationArguments[ PASSWORD_MD5_HASH_FIELD ] = value; } }

    public UsernamePasswordAuthenticationRequest()
      : base
      (
        new KeyValuePair<string, object>( USERNAME_FIELD, string.Empty ),
        new KeyValuePair<string, object>( PASSWORD_MD5_HASH_FIELD, string.Empty )
      )
    {

    }
  }
}
