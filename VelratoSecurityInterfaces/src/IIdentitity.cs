using Utils;
namespace Velrato.Security.Interfaces
{
    /// <summary>
    /// Interface that identifies a identity like the Credentials object or the Client object.
    /// </summary>
    public interface IIdentitity : IIdentifiable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is authenticated; otherwise, <c>false</c>.
        /// </value>
        bool IsAuthenticated { get; }

    }
}
