/*
 * Runs end-to-end tests in which a WCF-based server holds in-memory sample orders and products,
 * and one or two clients connect, query through a LINQ data context, change objects and check what
 * the server or a second client then reads. GetServer builds the sample store and a server whose
 * per-client delegate wraps one shared query handler in a request handler engine. GetClient
 * builds, connects and configures a client and hands back its service locator, client and data
 * context through out parameters. Each running test starts the server, creates its clients,
 * submits changes through the IChangeHandlerService found on a client's locator, and stops the
 * server in a finally block, so a failed assertion still shuts it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InterLinq.Base;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using InterLinq.Client;
using InterLinq.Server;
using InterLinq.Server.Services.Impl;
using InterLinq.Test.DH;
using Velrato.Server;
using Velrato.Core.Internal;
using Solbeno.Services.Interfaces;
using Solbeno.Client.Services.Impl;
using Velrato.Services;
using Solbeno.Services.Interfaces.Requests;
using Velrato.Client;
using Velrato.Client.Interfaces;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Profiles.WPF;
using Solbeno.Services.Impl;
using InterLinq.Velrato;
using Shared;
using InterLinq.Objects;
using Velrato.Configuration;
using Velrato.ProcessChains.Interfaces;

namespace InterLinq.Test
{
    /// <summary>
    /// Create changes and propagate those changes to another client.
    /// </summary>
    [TestClass()]
    public class TestTracker
    {
        /// <summary>
        /// Builds the sample data and a server whose delegate is called with a client id and
        /// returns the engine for that client. Every engine shares the same storage and
        /// queryHandler, because both are created once here and captured by the delegate. That
        /// sharing is what lets the tests compare one client's submitted changes with another
        /// client's later queries.
        /// </summary>
        private static IServer GetServer(int AmountOfProductsToCreate)
        {
            // The same argument is passed twice to the factory, and the result maps each type to
            // the list of its objects.
            Dictionary<Type, System.Collections.IList> storage = SampleDataFactory.
                CreateInterLinqOrdersWithContent(AmountOfProductsToCreate, AmountOfProductsToCreate);

            IQueryable<IProduct> products = ((List<IProduct>)storage[typeof(IProduct)]).AsQueryable();
            // Created outside the delegate so every client engine reuses this one handler instead
            // of building its own.
            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(storage));

            IServer server = WcfBasedServer.Create(delegate(string clientId)
            {
                // A new server-side locator is made per call, so service registrations are not
                // shared between client engines, while queryHandler is.
                ServiceRegistrationLocatorService serverSideServiceLocator = new ServiceRegistrationLocatorService();
                serverSideServiceLocator.RegisterService<Solbeno.Server.Services.Impl.BackendProviderService>
                        (new Solbeno.Server.Services.Impl.BackendProviderService());
                
                serverSideServiceLocator.RegisterService<QueryHandlerLocatorService>(
                    new QueryHandlerLocatorService() { QueryHandler = queryHandler });
                
                // The engine is built from the locator after the two registrations above and from
                // two handler definition files loaded by name. Those files must be present at run
                // time, which is why the test methods deploy them with DeploymentItem attributes.
                RequestHandlerEngine engine = RequestHandlerEngine.Create(serverSideServiceLocator,
                    RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"),
                    RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));

                // IAddRequestHandlerService is not registered in this method, so it is looked up
                // only after the engine exists; the added LINQ query handler uses the same shared
                // queryHandler.
                serverSideServiceLocator.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });

                // Also looked up after engine creation; it makes queryHandler the backend provider
                // as well.
                serverSideServiceLocator.GetRegisteredService<InterLinq.Services.Interface.IBackendProviderRegisterService>().
                   SetBackendProvider(queryHandler);

                return engine;
            });
            return server;
        }
        
        /// <summary>
        /// Each call yields an independent client whose name is "Client: " plus a new GUID, so two
        /// clients in one test get distinct names. The three out values belong together: the
        /// context queries through this client and this locator, and changes are submitted through
        /// services registered on this locator.
        /// </summary>
        private static void GetClient
            (
            out ServiceRegistrationLocatorService clientServiceLocator, 
            out IClient client, 
            out SampleDataContext ctx)
        {
            // A fresh locator per call keeps one client's registrations apart from another's.
            clientServiceLocator = new ServiceRegistrationLocatorService();
            client =  WcfBasedClient.Create("Client: " + Guid.NewGuid().ToString(),
                RequestHandlerEngine.Create(clientServiceLocator,
                RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));

            //Connect to the server
            client.Connect();

            //Configure the client to initialize and the setup the lazy loader plugin for
            //Solbeno.
            client.Process(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
            // The first profile goes through Process and the second through ProcessLocal; the same
            // Process-then-ProcessLocal pairing repeats for the dependency and setup requests
            // below.
            client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

            //Get the remote engine
            IRequestRemoteHandlerEngineLocatorService remoteServiceLocator = clientServiceLocator.
                GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>();
            //Set the remote engine into the service
            remoteServiceLocator.SetRemoteEngine(client);

            // The context's queries are routed through InterLinqQueryHandler and
            // InterLinqQueryProvider into a gateway built from this locator and client.
            ctx = new SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(clientServiceLocator, client))));
            
            // Registered only after ctx exists, since it needs ctx.QueryHandler.
            clientServiceLocator.RegisterService<QueryHandlerLocatorService>(
                    new QueryHandlerLocatorService() { QueryHandler = ctx.QueryHandler });

            // Dependency resolution comes after all registrations above, and the setup requests
            // come after both resolution pairs.
            client.Process(new ResolveServicesDependenciesRequest());
            client.Process(new ResolveProcessChainDependenciesRequest());

            client.ProcessLocal(new ResolveServicesDependenciesRequest());
            client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
            
            client.Process(new SetupServicesRequest());
            client.ProcessLocal(new SetupServicesRequest());
           
        }
    
        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestListIsReplaced()
        {

            // With 8, the factory receives 8 for both of its count arguments.
            IServer server = GetServer(8);
            try
            {
                Utils.PerformanceMeasurements measurements = new Utils.PerformanceMeasurements();
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;
                // The client is created only after Start, because GetClient connects at once.
                GetClient(out clientServiceLocator, out client, out ctx);
                IOrder[] orders = ctx.Orders.ToArray();
                // Needs at least one order; an empty result throws IndexOutOfRangeException here.
                IOrder firstOrder = orders[0];


                // Checked first so the "as" cast below cannot yield null and fail later with a
                // NullReferenceException.
                Assert.IsTrue(firstOrder.OrderPositions is ObservableList<IOrderPosition>);
                ObservableList<IOrderPosition> positions = firstOrder.OrderPositions as ObservableList<IOrderPosition>;
                // The new position has count 10 and the first product, and is tied to this
                // client's locator through AttachedServiceLocatorService.
                positions.Add(new InterLinqOrderPosition(10, ctx.Products.ToArray()[0]){
                    AttachedServiceLocatorService = clientServiceLocator
                });
                // Both the Add and this edit are made before the single SubmitChanges, so one
                // submit carries two kinds of change.
                firstOrder.OrderPositions[0].Count = 999;

                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                // Reloaded through the same context, and the loop below compares the two lists
                // position by position by Id and Count.
                IOrder[] reloadedOrders = ctx.Orders.ToArray();
                IOrder reloadedFirstOrder = reloadedOrders[0];

                // Loops over the local list's count, so the query result must hold at least as
                // many positions, or indexing reloadedFirstOrder throws.
                for (int i = 0; i < firstOrder.OrderPositions.Count; i++)
                {
                    Assert.AreEqual(firstOrder.OrderPositions[i].Id, reloadedFirstOrder.OrderPositions[i].Id);
                    Assert.AreEqual(firstOrder.OrderPositions[i].Count, reloadedFirstOrder.OrderPositions[i].Count);
                }
            }
            finally
            {
                // Runs even when an assertion throws, so the WCF server is not left running into
                // the next test.
                server.Stop();
            }
        }


        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestListIsReplacedLazyLoading()
        {
        }

        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestReload()
        {

            // With 1, each test below works on a store built with 1 for both factory counts.
            IServer server = GetServer(1);
            try
            {
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;
                GetClient(out clientServiceLocator, out client, out ctx);
                ServiceRegistrationLocatorService client2ServiceLocator;
                IClient client2;
                SampleDataContext ctx2;
                // A second, independent client with its own locator and context, used to see what
                // another client reads.
                GetClient(out client2ServiceLocator, out client2, out ctx2);
                IProduct product = ctx.Products.ToArray()[0];
                IProduct product2 = ctx2.Products.ToArray()[0];
                // Both clients start out reading the same name for the first product.
                Assert.IsTrue(product.Name == product2.Name);
                // A new GUID string almost surely differs from the current name, so the inequality
                // check below is meaningful.
                string randomString = Guid.NewGuid().ToString();
                product.Name = randomString;
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
                // Client 2's already loaded object still holds the old name after client 1
                // submits.
                Assert.IsFalse(product.Name == product2.Name);
                // Only after Refresh on client 2's own change handler does product2 carry the
                // submitted name.
                client2ServiceLocator.GetRegisteredService<IChangeHandlerService>().Refresh<IProduct>(product2);
                Assert.IsTrue(product.Name == product2.Name);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestOTInsert()
        {

            IServer server = GetServer(1);
            try
            {
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;
                GetClient(out clientServiceLocator, out client, out ctx);

                ServiceRegistrationLocatorService client2ServiceLocator;
                IClient client2;
                SampleDataContext ctx2;
                GetClient(out client2ServiceLocator, out client2, out ctx2);

                var products = ctx.Products.ToArray();
                // If client 1 reads n products here, client 2 must read n + 1 after the insert.
                int countBefore = products.Count();

                InterLinqProduct newProd = new InterLinqProduct("TEST", 1);
                // The product is queued with InsertOnSubmit and sent by the SubmitChanges that
                // follows.
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().InsertOnSubmit(newProd);
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                // Client 2 was created before the insert but queries only now, so its result must
                // include the new product.
                var productsOfClient2 = ctx2.Products.ToArray();
                int countAfter = productsOfClient2.Count();
                Assert.IsTrue(countAfter == countBefore + 1);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestOTInsertOverExistingObject()
        {

            IServer server = GetServer(1);
            try
            {
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;

                // Only one client exists while the change is made; the second is created after the
                // submit.
                GetClient(out clientServiceLocator, out client, out ctx);
                var orders = ctx.Orders.ToArray();
                var firstOrder = orders[0];
                int countBefore = firstOrder.OrderPositions.Count();
                // Unlike TestListIsReplaced, this position gets count 99 and no
                // AttachedServiceLocatorService.
                firstOrder.OrderPositions.Add(new InterLinqOrderPosition(99, ctx.Products.ToArray()[0]));
                
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                ServiceRegistrationLocatorService client2ServiceLocator;
                IClient client2;
                SampleDataContext ctx2;

                // Client 2 connects after the submit, so its first query of orders already
                // reflects the added position.
                GetClient(out client2ServiceLocator, out client2, out ctx2);

                var firstOrderOfClient2 = ctx2.Orders.ToArray()[0];

                int countAfter = firstOrderOfClient2.OrderPositions.Count();

                // For example, if the first order had 3 positions, client 2 must read 4.
                Assert.IsTrue(countAfter== countBefore +1);
            }
            finally
            {
                server.Stop();
            }
        }

        
        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestOTDelete()
        {

            IServer server = GetServer(1);
            try
            {
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;
                // Both clients are created before the delete, unlike the tests that work through
                // an order's positions.
                GetClient(out clientServiceLocator, out client, out ctx);

                ServiceRegistrationLocatorService client2ServiceLocator;
                IClient client2;
                SampleDataContext ctx2;
                GetClient(out client2ServiceLocator, out client2, out ctx2);

                var products = ctx.Products.ToArray();
                // If client 1 reads n products, client 2 must read n - 1 after the delete.
                int countBefore = products.Count();

                // DeleteOnSubmit takes an ISolbenoApplicationObject, so the product is cast; a
                // product that does not implement it would be passed as null.
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().DeleteOnSubmit(ctx.Products.ToArray()[0] as ISolbenoApplicationObject);
                // Sends the queued delete to the server.
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                var productsOfClient2 = ctx2.Products.ToArray();

                // Client 2 queries only after the submit, so the deleted product must be missing
                // from its result.
                Assert.IsTrue(productsOfClient2.Count() == countBefore - 1);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod()]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        public void TestOTDeleteOverExistingObject()
        {

            IServer server = GetServer(1);
            try
            {
                server.Start();
                ServiceRegistrationLocatorService clientServiceLocator;
                IClient client;
                SampleDataContext ctx;

                GetClient(out clientServiceLocator, out client, out ctx);
                var orders = ctx.Orders.ToArray();
                var firstOrder = orders[0];
                // Must be at least 1, or RemoveAt(0) below throws ArgumentOutOfRangeException.
                int countBefore = firstOrder.OrderPositions.Count();
                // The removal is made directly on the loaded list, with no DeleteOnSubmit call,
                // and is sent by the SubmitChanges below.
                firstOrder.OrderPositions.RemoveAt(0);
                
                clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                ServiceRegistrationLocatorService client2ServiceLocator;
                IClient client2;
                SampleDataContext ctx2;

                // Client 2 connects after the submit, so its first query sees the order with one
                // position fewer.
                GetClient(out client2ServiceLocator, out client2, out ctx2);
                var firstOrderOfClient2 = ctx2.Orders.ToArray()[0];

                int countAfter = firstOrderOfClient2.OrderPositions.Count();

                // For example, 3 positions before the removal must read as 2 for client 2.
                Assert.IsTrue(countAfter == countBefore - 1);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod()]
        public void TestListIsReplacedCacheBased()
        {

        }
    }
}
