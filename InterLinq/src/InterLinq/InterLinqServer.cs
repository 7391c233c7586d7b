using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Server;
using Velrato.Services;
using InterLinq.Base;
using InterLinq.Server.Services.Impl;
using InterLinq.Services.Interface;
using InterLinq.Velrato;
using Solbeno.Server.Services.Impl;

namespace InterLinq
{
    /// <summary>
    /// Sets up a server whose engines answer InterLinq queries and submits.
    /// </summary>
    public static class InterLinqServer
    {
        /// <summary>
        /// Each client gets its own locator and engine from the two handler files; the query
        /// handler and the backend provider behind them are shared. The server is returned
        /// unstarted.
        /// </summary>
        public static IServer GetVelratoServerForInterLinq(IQueryHandler queryHandler, IBackendProvider backendProvider,
            string serverInternalHandlersFile, string serverApplicationHandlersFile, string address)
        {
            return WcfBasedServer.Create(clientId =>
                {
                    var serviceLocator = new ServiceRegistrationLocatorService();
                    serviceLocator.RegisterService<BackendProviderService>(new BackendProviderService());
                    serviceLocator.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService
                        {
                            QueryHandler = queryHandler
                        });

                    var engine = RequestHandlerEngine.Create(serviceLocator,
                                                             RequestHandlerLoader.Load(serverApplicationHandlersFile),
                                                             RequestHandlerLoader.Load(serverInternalHandlersFile));

                    serviceLocator.GetRegisteredService<IAddRequestHandlerService>()
                        .AddAddionalHandler(new ExecuteLinqQueryRequestHandler
                            {
                                QueryHandler = queryHandler
                            });

                    serviceLocator.GetRegisteredService<IBackendProviderRegisterService>()
                        .SetBackendProvider(backendProvider);

                    return engine;
                }, address);
        }
    }
}
