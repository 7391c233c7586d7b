/*
 * Holds a user's identifier together with an MD5 hash of their password.
 */
using System.Security;
using Utils;

namespace Velrato.Security.Authentication
{
	public class User : IIdentifiable
	{
		public string PasswordMd5Hash { get; set; }
		public string Id { get; set; }
	}
}
