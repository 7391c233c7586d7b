using Velrato.Client;
using Velrato.Client.Interfaces;
using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.ProcessChains.Interfaces;
using Velrato.Profiles.WPF;
using Velrato.Services;
using Solbeno.Services.Interfaces.Requests;
using InterLinq.Server.Services.Impl;
using InterLinq.Velrato;

namespace InterLinq.Client
{
    /// <summary>
    /// Connects a client to an InterLinq server and sets up both sides.
    /// </summary>
    public static class InterLinqClientFactory
    {
        /// <summary>
        /// In this order: connect, load the server's and the client's profile, link the remote
        /// engine, register the context's query handler, then resolve dependencies and set up the
        /// services on the server and on the client.
        /// </summary>
        public static void CreateVelratoClientForInterlinq(string clientHandlersFile, string serverProfileFile, string clientProfileFile,
            string clientId, string address, out IClient client, out ClientContext context, out IServiceLocatorService serviceLocator)
        {
            var clientServiceLocator = new ServiceRegistrationLocatorService();

            client = WcfBasedClient.Create(clientId,
                                           RequestHandlerEngine.Create(clientServiceLocator, RequestHandlerLoader.Load(clientHandlersFile)),
                                           address);

            client.Connect();

            client.Process(new WpfBasedProfileLoadRequest("Profile", serverProfileFile));
            client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", clientProfileFile));

            clientServiceLocator.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);

            context = new ClientContext
                {
                    QueryHandler = new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(clientServiceLocator, client)))
                };

            clientServiceLocator.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService
                {
                    QueryHandler = context.QueryHandler
                });

            client.Process(new ResolveServicesDependenciesRequest());
            client.Process(new ResolveProcessChainDependenciesRequest());

            client.ProcessLocal(new ResolveServicesDependenciesRequest());
            client.ProcessLocal(new ResolveProcessChainDependenciesRequest());

            client.Process(new SetupServicesRequest());
            client.ProcessLocal(new SetupServicesRequest());

            serviceLocator = clientServiceLocator;
        }
    }
}
