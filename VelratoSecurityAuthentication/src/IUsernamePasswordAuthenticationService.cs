namespace Velrato.Security.UserPassword.Interfaces
{
    /// <summary>
    /// Authenticates the client's user at the server by name and password.
    /// </summary>
    public interface IUsernamePasswordAuthenticationService
    {
        bool Authenticate(string id, string password);
    }
}
