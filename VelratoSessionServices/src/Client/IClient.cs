using Velrato.Core.Interfaces;

namespace Velrato.Client.Interfaces
{
    /// <summary>
    /// A client of the server. As an engine it runs each request on this client's engine on the
    /// server, so it is what the client's SetRemoteEngine takes.
    /// </summary>
    public interface IClient : IRequestHandlerEngine
    {
        /// <summary>
        /// Opens the connection to the server; Process needs it.
        /// </summary>
        void Connect();

        /// <summary>
        /// Runs the request on the client's own engine.
        /// </summary>
        object ProcessLocal(IRequest request);
    }
}
