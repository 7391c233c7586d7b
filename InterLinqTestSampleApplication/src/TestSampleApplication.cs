/*
 * Runs an interactive end-to-end sample. A WCF-based server serves a large random InterLinq data
 * set, and an in-process client connects to it and routes LINQ queries through the request-handler
 * pipeline. A WPF window shows client views next to a view over the server data directly. The
 * server builds one engine per client from XAML files, all sharing one query handler, while the
 * client loads profiles, resolves and sets up services, then blocks on the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InterLinq.Test.UI;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Velrato.Client;
using Velrato.Client.Interfaces;
using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.ProcessChains.Interfaces;
using Velrato.Profiles.WPF;
using Velrato.Server;
using Velrato.Services;
using Solbeno.Services.Interfaces.Requests;
using Velrato.Session.Interfaces;
using Solbeno.Server.Services.Impl;
using InterLinq.Client;
using InterLinq.Objects;
using InterLinq.Velrato;
using InterLinq.Server.Services.Impl;
using InterLinq.Services.Interface;
using InterLinq.Test.DH;
using Velrato.Core.Internal;

namespace InterLinq.Test
{
    [TestClass]
    public class TestSampleApplication
    {
        /// <summary>
        /// The deployment items copy the four request-handler XAML files that RunSampleApplication
        /// loads by file name. The run itself is handed to WPFTestHelper as a
        /// CrossAppDomainDelegate.
        /// </summary>
        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [Description("starts a test application that is able to query for objects")]
        public void TestSampleApplicationUI()
        {
            WPFTestHelper.RunTest(new CrossAppDomainDelegate(RunSampleApplication));
        }

        public static void RunSampleApplication()
        {
            // Produces between 10000 and 19999 products and 2 to 29 orders.
            Dictionary<Type, System.Collections.IList> dictionary = SampleDataFactory.CreateInterLinqOrdersWithContent(10000, 20000);
            // The cast depends on the factory storing a List<IProduct> under typeof(IProduct).
            // This queryable reads the server objects in-process for the Products.Server view.
            var productsAll = ((List<IProduct>)dictionary[typeof(IProduct)]).AsQueryable();

            // A single handler over the whole dictionary, captured by the per-client delegate
            // below, so every client's engine queries the same objects.
            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new Shared.ObjectBasedDataSource(dictionary));

            //sample: server config
            IServer server = WcfBasedServer.Create(clientId => //delegate to setup a request handler engine for one client
            {
                // This body runs for each connecting client id and returns that client's engine,
                // and each client gets its own service locator.
                ServiceRegistrationLocatorService serviceLocator = new ServiceRegistrationLocatorService();
                serviceLocator.RegisterService(new BackendProviderService()); //register basic solbeno services
                serviceLocator.RegisterService(new QueryHandlerLocatorService //register services
                                                    {
                                                        QueryHandler = queryHandler
                                                    });

                RequestHandlerEngine requestHandlerEngine = RequestHandlerEngine.Create(
                            serviceLocator, //service locator
                            RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"), //engine
                            RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml")); //internal engine

                // The LINQ query handler and the backend are attached through services fetched
                // from the locator after the engine has been created from it.
                serviceLocator.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(
                    new ExecuteLinqQueryRequestHandler { QueryHandler = queryHandler } //register request handler
                );

                // set backend
                serviceLocator.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);

                return requestHandlerEngine;
            }

            // start server
            );
            // Any exception is logged and turned into a test failure by Assert.Fail, and the
            // finally block stops the server in every case.
            try
            {
                server.Start();

                // prepare UI and start UI
                ServiceRegistrationLocatorService services = new ServiceRegistrationLocatorService();

                //create client and connect to server
                //sample: create client
                IClient client = WcfBasedClient.Create("Client 1",                                      //client id
                                                       RequestHandlerEngine.Create(                     //client request handler
                                                           services,                                    //client request handler service locator
                                                           RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")//client request handler engine
                                                           ));

                // Connects before any request is sent to the server.
                client.Connect();

                // Process and ProcessLocal load different profile files, one through the server
                // and one into the client's own engine.
                client.Process(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
                client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

                // let server handle local requests
                services.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);

                // --- InterLinq
                SampleDataContext clientDataContext = new SampleDataContext(
                    new InterLinqQueryHandler(
                        new InterLinqQueryProvider(
                            new VelratoBasedLinqQueryGateway(
                                services,
                                client))));
                
                // The client query handler is registered before the dependency resolution and
                // setup requests below.
                services.RegisterService(new QueryHandlerLocatorService { QueryHandler = clientDataContext.QueryHandler });

                // prepare services
                client.Process(new ResolveServicesDependenciesRequest());
                // Dependencies are resolved on both sides before setup is requested, first for
                // services and then for process chains.
                client.Process(new ResolveProcessChainDependenciesRequest());

                client.ProcessLocal(new ResolveServicesDependenciesRequest());
                client.ProcessLocal(new ResolveProcessChainDependenciesRequest());

                client.Process(new SetupServicesRequest());
                client.ProcessLocal(new SetupServicesRequest());

                // start UI
                new SampleApplication(500, new[]{
                    new SampleApplication.ContentEntry
                    {
                        // The client view queries through InterLinq and gets the client services,
                        // while the server view gets the in-process queryable and null services.
                        UserControl = new ProductsView(clientDataContext.Products, services),
                        UserControlName = "Products.Client"
                    },

                    new SampleApplication.ContentEntry
                    {
                        UserControl = new ProductsView(productsAll, null), // server data
                        UserControlName = "Products.Server"
                    },

                    new SampleApplication.ContentEntry
                    {
                        UserControl = new ServicesStatisticsView(services),
                        UserControlName = "Services.Statistics"
                    },

                    new SampleApplication.ContentEntry
                    {
                        UserControl = new ServicesView(services),
                        UserControlName = "Services"
                    },
                }).ShowDialog();

                // Sent once ShowDialog returns, that is, after the window is closed.
                client.Process(new CloseSessionRequest());
            }
            catch (Exception ex)
            {
                Logger.WriteDebug(ex.StackTrace);
                Assert.Fail(ex.Message);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
