using Utils;

namespace Velrato.Security.Interfaces
{
    /// <summary>
    /// A service that manages the authentication of identities.
    /// This service is usually used first-hand by the presentation layer,
    /// or in the coordination between presentation and application layer.
    /// </summary>
    public interface IAuthenticationManagementService
    {
        /// <summary>
        /// Authenticate the context identity with a given request. 
        /// </summary>
        /// <param name="request">The authentication request.</param>
        /// <returns>True, if the authentication was successfull</returns>
        bool Authenticate(DoAuthenticationRequest request);
        /// <summary>
        /// Validate if the current context identity is authenticated correctly.
        /// </summary>
        /// <returns>True, if the identity is authenticated</returns>
        bool IsAuthenticated();
        /// <summary>
        /// Get the identity of of the current context.
        /// (This might be either the credentials of the current User or the credentials of the current Client).
        /// </summary>
        /// <returns>The identity of the current context.</returns>
        IIdentitity GetIdentity();
    }
}
