/*
 * Turns one request into many. The handler looks up the local engine once, then walks every
 * registered process chain executor and each of its steps in order, sending every step through
 * that engine one at a time.
 */
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.ProcessChains.Interfaces;
using Velrato.Services;

namespace Velrato.ProcessChains
{
    /// <summary>
    /// Sends one ResolveDependenciesRequest per step of every registered process chain executor.
    /// </summary>
    public class ResolveProcessChainDependenciesRequestHandler : RequestHandler<ResolveProcessChainDependenciesRequest>
    {
        protected override object OnProcessRequest(ResolveProcessChainDependenciesRequest request, IServiceLocatorService serviceLocator)
        {
            var localEngine = serviceLocator.GetRegisteredService<RequestHandlerEngineLocatorServiceIfc>().GetLocalEngine();
            foreach (var executor in serviceLocator.GetRegisteredServices<ProcessChainExecutorService>())
            {
                foreach (var step in executor.Steps)
                {
                    localEngine.Process(new ResolveDependenciesRequest() { ResolveMyReferences = step });
                }
            }
            // The results of the per-step requests are discarded, so true comes back whatever each
            // step resolved. An exception from any step ends the loop early instead.
            return true;
        }
    }
}
