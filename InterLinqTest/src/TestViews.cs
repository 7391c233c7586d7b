/*
 * Tests for views that expose properties of source objects under alias names. The first test
 * builds a GenericView in memory over two cached products and checks that a typed projection reads
 * and writes through to them. The other three tests start a WCF-based server whose per-session
 * engine answers LINQ queries from an in-memory object collection. Each connects a client, loads
 * profiles, resolves dependencies and sets up services in a fixed order, then queries through
 * SampleDataContext. They check write-back after SubmitChanges, rejection of writes on read-only
 * views, and that a pending change deposited on the client appears on a loaded object; each stops
 * the server in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using InterLinq.Views;
using Solbeno.Services.Interfaces;
using Solbeno.Services.Impl;
using Velrato.Services;
using InterLinq.Test.DH;
using InterLinq.Server.Services.Impl;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Server;
using Shared;
using InterLinq.Objects;
using Velrato.Client;
using Velrato.Security.UserPassword.Interfaces;
using Velrato.Configuration;
using Velrato.Session.Interfaces;
using Solbeno.Services.Interfaces.Requests;
using InterLinq.Services.Interface;
using InterLinq.Client;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;
using Velrato.ProcessChains.Interfaces;
using InterLinq.Server;
using InterLinq.Velrato;
using Velrato.Profiles.WPF;

namespace InterLinq.Test
{
    [TestClass]
    public class TestViews
    {
        [TestMethod]
        public void RunSimpleView()
        {

            // The same locator is attached to both products and to the view, and it holds the
            // SimpleCache, so all of them share one service registry.
            ServiceRegistrationLocatorService serviceLocatorService = new ServiceRegistrationLocatorService();
            InterLinqProduct product1 = new InterLinqProduct { Name = "Gugus1", AttachedServiceLocatorService = serviceLocatorService };
            InterLinqProduct product2 = new InterLinqProduct { Name = "Gugus2", AttachedServiceLocatorService = serviceLocatorService };
            SimpleCache simpleCache = new SimpleCache();
            serviceLocatorService.RegisterService<SimpleCache>(simpleCache);
            // Both products are put in the cache under their own Id before any view entry refers
            // to them.
            simpleCache.AddOrUpdateCachedValue(product1.Id, product1);
            simpleCache.AddOrUpdateCachedValue(product2.Id, product2);

            GenericView view = new GenericView { AttachedServiceLocatorService = serviceLocatorService };
            
            // Each entry pairs a source object with a "Property as Alias" spec. The asserts below
            // expect ProductName1 to read product1.Name ("Gugus1") and ProductName2 to read
            // product2.Name ("Gugus2").
            view.AddEntryFromDatasourceToView(product1, "Name as ProductName1");
            view.AddEntryFromDatasourceToView(product2, "Name as ProductName2");

            // The typed wrapper reads and writes the generic view only by alias name, so its
            // property names need not match the source properties.
            ProductView projection = new ProductView(view);

            Assert.AreEqual("Gugus1", projection.ProductName1);
            Assert.AreEqual("Gugus2", projection.ProductName2);
            
            // The setters must write through to the source objects: after these two lines
            // product1.Name is "1" and product2.Name is "2".
            projection.ProductName1 = "1";
            projection.ProductName2 = "2";

            Assert.AreEqual("1", product1.Name);
            Assert.AreEqual("2", product2.Name);

            // A second projection is built over the same view through the helper, and it must read
            // "1" and "2", the values written through the first projection.
            projection = GenericVieweHelper.AsTypedView<ProductView>(view);
            Assert.AreEqual("1", projection.ProductName1);
            Assert.AreEqual("2", projection.ProductName2);

        }


        /// <summary>
        /// Typed wrapper over a GenericView. Each property forwards to GetValue or SetValue with an
        /// alias string that has to match exactly the alias given after "as" in the entry spec.
        /// </summary>
        private class ProductView : InterLinq.Views.TypedView
        {

            public ProductView(GenericView view): base(view)
            {

            }
            public ProductView()
            {
            }

            public string ProductName1
            {
                // "ProductName1" must stay in step with the spec "Name as ProductName1" used in
                // RunSimpleView.
                get { return this.GetValue<string>("ProductName1"); }
                set { this.SetValue("ProductName1", value); }
            }

            public string ProductName2
            {
                get { return this.GetValue<string>("ProductName2"); }
                set { this.SetValue("ProductName2", value); }
            }


        }

        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        public void RunLinqBasedView()
        {
            // The collection maps each type to its list of sample objects. The IProduct list is
            // used later to supply the expected product names.
            Dictionary<Type, System.Collections.IList> collection = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);

            var products = (from i in (List<IProduct>)collection[typeof(IProduct)] select i).AsQueryable();

            // This one handler answers queries from the in-memory lists, and every engine built by
            // the factory below shares it, so all sessions see the same data.
            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(collection));


            // Factory handed to the server, which calls it with a session id. Each call builds a
            // fresh host locator and engine, but they all point at the shared queryHandler.
            IRequestHandlerEngine createRequestHandlerEngine(string sessionId)
            {
                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceHost = new ServiceRegistrationLocatorService();
                serviceRegistrationLocatorServiceHost.RegisterService<Solbeno.Server.Services.Impl.BackendProviderService>(new Solbeno.Server.Services.Impl.BackendProviderService());
                // These services are in the host locator before the engine is created from the
                // application and internal handler definition files.
                serviceRegistrationLocatorServiceHost.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = queryHandler });

                var engine = RequestHandlerEngine.Create(serviceRegistrationLocatorServiceHost,
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"),
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));

                // IAddRequestHandlerService is not registered above, so this lookup depends on the
                // engine created just before it. The added handler executes LINQ queries against
                // queryHandler.
                serviceRegistrationLocatorServiceHost.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });

                // queryHandler is also set as the backend provider, so it serves both as query
                // source and as backend.
                serviceRegistrationLocatorServiceHost.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);

                return engine;
            }

            IServer server = WcfBasedServer.Create(createRequestHandlerEngine);

            try
            {
                // The server has to be running before the client connects below.
                server.Start();

                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceClient = new ServiceRegistrationLocatorService();
                // The client engine uses its own locator and only the client internal handler
                // definitions. It is kept apart from the host locators.
                var client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceRegistrationLocatorServiceClient, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
                client.Connect();
                // Process sends a request to the server engine, while ProcessLocal runs it on the
                // client engine; each side loads a different profile file.
                client.Process(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
                client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

                // The client is set as the remote engine, so client-side services can forward
                // requests through it to the server.
                serviceRegistrationLocatorServiceClient.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);

                // Queries on dataContext go through InterLinqQueryHandler and
                // InterLinqQueryProvider to a gateway that uses the client locator and the client
                // connection.
                var dataContext = new SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceRegistrationLocatorServiceClient, client))));

                // The client query handler is registered only once the data context exists. On
                // both sides dependencies are then resolved, services first and process chains
                // second, before services are set up.
                serviceRegistrationLocatorServiceClient.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = dataContext.QueryHandler });
                client.Process(new ResolveServicesDependenciesRequest());
                client.Process(new ResolveProcessChainDependenciesRequest());
                client.ProcessLocal(new ResolveServicesDependenciesRequest());
                client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
                client.Process(new SetupServicesRequest());
                client.ProcessLocal(new SetupServicesRequest());

                {
                    // Each product is wrapped in a GenericView with a single entry that maps Name
                    // to ProductName; the query runs when ToArray is called.
                    var productsFromDbContext = from p in dataContext.Products select new GenericView(new InternalData[] { new InternalData(p, new string[] { "Name as ProductName" }) });

                    var viewsFromDbContext = productsFromDbContext.ToArray();

                    // The first view is compared with the first product of the sample list, so
                    // this relies on the query returning products in list order.
                    Assert.AreEqual(viewsFromDbContext[0].GetValue<string>("ProductName"), (collection[typeof(IProduct)][0] as IProduct).Name);
                    // A view built without AsReadOnly over these objects must report the alias as
                    // writable.
                    Assert.IsFalse(viewsFromDbContext[0].GetIsReadOnly("ProductName"));
                    viewsFromDbContext[0].SetValue("ProductName", "Gugus");

                    // The new name is sent on through the change handler service. A fresh query
                    // afterwards must return "Gugus" as the first product's Name.
                    serviceRegistrationLocatorServiceClient.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                    Assert.AreEqual(dataContext.Products.ToArray()[0].Name, "Gugus");
                }

                // test readonly
                {
                    // AsReadOnly is applied to each view inside the projection, so every resulting
                    // view should mark ProductName as read-only.
                    var productsFromDbContext = from p in dataContext.Products select new GenericView(new InternalData[] { new InternalData(p, new string[] { "Name as ProductName" }) }).AsReadOnly();

                    var viewsFromDbContext = productsFromDbContext.ToArray();

                    Assert.AreEqual(viewsFromDbContext[0].GetValue<string>("ProductName"), (collection[typeof(IProduct)][0] as IProduct).Name);
                    Assert.IsTrue(viewsFromDbContext[0].GetIsReadOnly("ProductName"));
                    // A flag is used so that only a NotSupportedException from this one SetValue
                    // call counts, and not one thrown during setup.
                    bool exceptionOccured = false;
                    try
                    {
                        viewsFromDbContext[0].SetValue("ProductName", "Gugus1");
                    }
                    catch (NotSupportedException exc)
                    {
                        exceptionOccured = true;
                    }
                    
                    // exception has to occur
                    Assert.IsTrue(exceptionOccured);
                }
            }
            finally
            {
                server.Stop();
            }
        }
        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        public void RunLinqBasedViewWithOrthogonalObjects()
        {
            // The same setup as RunLinqBasedView, but the sample objects come from the WPF-based
            // factory.
            Dictionary<Type, System.Collections.IList> collection = SampleDataFactory.CreateWPFOrdersWithContent(2, 10);

            var products = (from i in (List<IProduct>)collection[typeof(IProduct)] select i).AsQueryable();

            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(collection));


            IRequestHandlerEngine createRequestHandlerEngine(string sessionId)
            {
                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceHost = new ServiceRegistrationLocatorService();
                serviceRegistrationLocatorServiceHost.RegisterService<Solbeno.Server.Services.Impl.BackendProviderService>(new Solbeno.Server.Services.Impl.BackendProviderService());
                serviceRegistrationLocatorServiceHost.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = queryHandler });

                var engine = RequestHandlerEngine.Create(serviceRegistrationLocatorServiceHost,
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"),
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));

                serviceRegistrationLocatorServiceHost.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });

                serviceRegistrationLocatorServiceHost.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);

                return engine;
            }

            IServer server = WcfBasedServer.Create(createRequestHandlerEngine);

            try
            {
                server.Start();

                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceClient = new ServiceRegistrationLocatorService();
                var client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceRegistrationLocatorServiceClient, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
                client.Connect();
                client.Process(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
                client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

                serviceRegistrationLocatorServiceClient.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);

                var dataContext = new SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceRegistrationLocatorServiceClient, client))));

                serviceRegistrationLocatorServiceClient.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = dataContext.QueryHandler });
                client.Process(new ResolveServicesDependenciesRequest());
                client.Process(new ResolveProcessChainDependenciesRequest());
                client.ProcessLocal(new ResolveServicesDependenciesRequest());
                client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
                client.Process(new SetupServicesRequest());
                client.ProcessLocal(new SetupServicesRequest());

                // No AsReadOnly is applied here, yet the asserts below expect ProductName to be
                // read-only and SetValue to throw NotSupportedException for these objects.
                var productsFromDbContext = from p in dataContext.Products select new GenericView(new InternalData[] { new InternalData(p, new string[] { "Name as ProductName" }) });

                var viewsFromDbContext = productsFromDbContext.ToArray();

                Assert.AreEqual(viewsFromDbContext[0].GetValue<string>("ProductName"), (collection[typeof(IProduct)][0] as IProduct).Name);
                Assert.IsTrue(viewsFromDbContext[0].GetIsReadOnly("ProductName"));
                bool exceptionThrown = false;
                try
                {
                    viewsFromDbContext[0].SetValue("ProductName", "Gugus");
                }
                catch (NotSupportedException)
                {
                    exceptionThrown = true;
                }
                Assert.IsTrue(exceptionThrown);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")] 
        public void RunPendingChangesWhileLoadingAnObject()
        {
            // InterLinq sample objects again, with the same server and client setup as
            // RunLinqBasedView.
            Dictionary<Type, System.Collections.IList> collection = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);

            var products = (from i in (List<IProduct>)collection[typeof(IProduct)] select i).AsQueryable();

            ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(collection));

            IRequestHandlerEngine createRequestHandlerEngine(string sessionId)
            {
                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceHost = new ServiceRegistrationLocatorService();
                serviceRegistrationLocatorServiceHost.RegisterService<Solbeno.Server.Services.Impl.BackendProviderService>(new Solbeno.Server.Services.Impl.BackendProviderService());
                serviceRegistrationLocatorServiceHost.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = queryHandler });

                var engine = RequestHandlerEngine.Create(serviceRegistrationLocatorServiceHost,
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"),
                        RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));

                serviceRegistrationLocatorServiceHost.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });

                serviceRegistrationLocatorServiceHost.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);

                return engine;
            }

            IServer server = WcfBasedServer.Create(createRequestHandlerEngine);

            try
            {
                server.Start();

                ServiceRegistrationLocatorService serviceRegistrationLocatorServiceClient = new ServiceRegistrationLocatorService();
                var client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceRegistrationLocatorServiceClient, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
                client.Connect();
                client.Process(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
                client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

                serviceRegistrationLocatorServiceClient.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);

                var dataContext = new SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceRegistrationLocatorServiceClient, client))));

                serviceRegistrationLocatorServiceClient.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService() { QueryHandler = dataContext.QueryHandler });
                client.Process(new ResolveServicesDependenciesRequest());
                client.Process(new ResolveProcessChainDependenciesRequest());
                client.ProcessLocal(new ResolveServicesDependenciesRequest());
                client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
                client.Process(new SetupServicesRequest());
                client.ProcessLocal(new SetupServicesRequest());

                // A pending change of Name to "Gugus" is deposited for the first product. It is
                // keyed by the product's Id as a string, its runtime type and its current version,
                // and it is deposited before the product is loaded.
                serviceRegistrationLocatorServiceClient.GetRegisteredService<IAppliedChangesOnObjectsCollectorService>().DepositeValueChangedByObjectIdEntry("Name", "Gugus",
                            (collection[typeof(IProduct)][0] as IProduct).Id.ToString(), collection[typeof(IProduct)][0].GetType(), ((Solbeno.Services.Interfaces.IVersionedObject)collection[typeof(IProduct)][0]).GetVersion());

                {
                    // SubmitChanges is never called, so the "Gugus" checked below can only come
                    // from the deposited change being applied when the object is loaded.
                    var productsFromDbContext = from p in dataContext.Products select p;

                    var firstProduct = productsFromDbContext.ToArray()[0];

                    Assert.AreEqual(firstProduct.Name, "Gugus");
                }
            }
            finally
            {
                // The server is stopped in finally, so a failed assert or exception does not leave
                // it running for later tests.
                server.Stop();
            }
        }
    }
}
