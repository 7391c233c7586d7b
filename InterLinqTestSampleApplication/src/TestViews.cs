/*
 * Tests views that expose chosen properties of underlying objects under alias names. The first
 * test builds a GenericView over two in-memory products that share one service locator and cache,
 * wraps it in a typed subclass, and checks that reads and writes reach the products. The three
 * LINQ tests each start a WCF server whose engine factory wraps one shared object query handler,
 * then connect a client and load profiles. They resolve dependencies and set up services on both
 * sides, then query products through a data context that sends queries to the server. Those tests
 * check writable and read-only views and pending changes applied while loading, and they stop the
 * server in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Velrato.Client;
using Velrato.Client.Interfaces;
using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Profiles.WPF;
using Velrato.ProcessChains.Interfaces;
using Velrato.Server;
using Velrato.Services;
using Solbeno.Services.Interfaces.Requests;
using Solbeno.Client.Services.Impl;
using Solbeno.Services.Impl;
using Solbeno.Services.Interfaces;
using Solbeno.Server.Services.Impl;
using Solbeno.Types;
using InterLinq.Objects;
using InterLinq.Views;
using InterLinq.Server.Services.Impl;
using InterLinq.Services.Interface;
using InterLinq.Services;
using InterLinq.Velrato;
using InterLinq.Client;

namespace InterLinq.Test {

	[TestClass]
	public class TestViews {

		/// <summary>
		/// Typed wrapper whose properties read and write through GetValue and SetValue by alias, so
		/// each key string must match an "as" alias given when the entries were added, here
		/// ProductName1 and ProductName2.
		/// </summary>
		private class ProductView : TypedView {

			public string ProductName1 {
				get { return GetValue<string>("ProductName1"); }
				set { SetValue("ProductName1", value); }
			}

			public string ProductName2 {
				get { return GetValue<string>("ProductName2"); }
				set { SetValue("ProductName2", value); }
			}

			/// <summary>
			/// Wraps an existing view object; the first test passes the GenericView it has just
			/// filled.
			/// </summary>
			public ProductView(ISolbenoApplicationObject view) : base(view) {
			}

			public ProductView() : base() {
			}
		}

		[TestMethod]
		public void RunSimpleView() {
			// Both products are attached to the same locator, which later also holds the cache, so
			// products, cache and view all resolve services from one place.
			List<InterLinqProduct> products = new List<InterLinqProduct>();
			ServiceRegistrationLocatorService locatorService = new ServiceRegistrationLocatorService();
			products.Add(new InterLinqProduct() { Name = "Gugus1", AttachedServiceLocatorService = locatorService });
			products.Add(new InterLinqProduct() { Name = "Gugus2", AttachedServiceLocatorService = locatorService });

			SimpleCache cache = new SimpleCache();
			locatorService.RegisterService(cache);

			// Each product is cached under its own Id, and the view created below is attached to
			// the same locator that holds this cache.
			cache.AddOrUpdateCachedValue(products[0].Id, products[0]);
			cache.AddOrUpdateCachedValue(products[1].Id, products[1]);

			GenericView view = new GenericView() { AttachedServiceLocatorService = locatorService };
			// "Name as ProductName1" exposes the first product's Name property under the alias
			// ProductName1; the second entry maps the other product to ProductName2.
			view.AddEntryFromDatasourceToView(products[0], "Name as ProductName1");
			view.AddEntryFromDatasourceToView(products[1], "Name as ProductName2");

			ProductView productView = new ProductView(view);

			Assert.AreEqual("Gugus1", productView.ProductName1);
			Assert.AreEqual("Gugus2", productView.ProductName2);

			// Setting values through the typed view must write through to the source products,
			// which the next two assertions check on the original objects.
			productView.ProductName1 = "1";
			productView.ProductName2 = "2";

			Assert.AreEqual("1", products[0].Name);
			Assert.AreEqual("2", products[1].Name);

			// Re-wrapping the same GenericView through the helper must still show the values
			// written above, "1" and "2", not the original names.
			productView = GenericVieweHelper.AsTypedView<ProductView>(view);

			Assert.AreEqual("1", productView.ProductName1);
			Assert.AreEqual("2", productView.ProductName2);
		}

		[TestMethod]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Application.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Internal.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Application.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void RunLinqBasedView() {
			Dictionary<Type, IList> collection;
			ObjectQueryHandler queryHandler;
			IQueryable<IProduct> products;
			IServer server;
			ServiceRegistrationLocatorService serviceLocator;
			IClient client;
			// Sample data comes back as a dictionary of lists keyed by interface type; the casts
			// below assume the IProduct entry is a List<IProduct>.
			collection = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);
			products = ((List<IProduct>)collection[typeof(IProduct)]).AsQueryable();
			// This single handler is captured by the server factory lambda, so every engine it
			// builds queries the same in-memory collection the assertions read from.
			queryHandler = new ObjectQueryHandler(new Shared.ObjectBasedDataSource(collection));
			// The factory builds a fresh locator and request handler engine for each id it is
			// called with.
			server = WcfBasedServer.Create((id) => {
				ServiceRegistrationLocatorService locatorService = new ServiceRegistrationLocatorService();
				locatorService.RegisterService(new BackendProviderService());
				locatorService.RegisterService(new QueryHandlerLocatorService() { QueryHandler = queryHandler });
				// The engine is created before the two lookups below, which fetch services from
				// the same locator that this lambda does not register explicitly.
				RequestHandlerEngine handlerEngine = RequestHandlerEngine.Create(locatorService, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"), RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));
				locatorService.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });
				locatorService.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);
				return handlerEngine;
			});
			// Start sits inside the try so that Stop in the finally block runs even when setup or
			// an assertion fails.
			try {
				server.Start();
				serviceLocator = new ServiceRegistrationLocatorService();
				client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceLocator, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
				client.Connect();
				// Process is given the server-side profile file and ProcessLocal the client-side
				// one, so each end loads its own profile.
				client.Process(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile_Server.xaml"));
				client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile.xaml"));
				// The client becomes the remote engine in the client locator; the gateway created
				// next uses the same locator and client to send queries.
				serviceLocator.GetRegisteredService<global::Velrato.Core.Internal.IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);
				// Queries on the context pass from the query handler to the provider, then the
				// gateway, then over the client to the server.
				DH.SampleDataContext context = new DH.SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceLocator, client))));
				serviceLocator.RegisterService(new QueryHandlerLocatorService() { QueryHandler = context.QueryHandler });
				// Dependencies are resolved remotely and locally, and only then are services set
				// up on both sides; all of this runs before the first query.
				client.Process(new ResolveServicesDependenciesRequest());
				client.Process(new ResolveProcessChainDependenciesRequest());
				client.ProcessLocal(new ResolveServicesDependenciesRequest());
				client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
				client.Process(new SetupServicesRequest());
				client.ProcessLocal(new SetupServicesRequest());
				// Each product is projected into a GenericView that exposes its Name under the
				// alias ProductName.
				var query = from p in context.Products select new GenericView(new InternalData[] { new InternalData(p, "Name as ProductName") });
				GenericView[] views = query.ToArray();
				// Compares the first view with the first product in the source collection, so it
				// assumes the query returns products in collection order.
				Assert.AreEqual(views[0].GetValue<string>("ProductName"), ((IProduct)collection[typeof(IProduct)][0]).Name);
				Assert.IsFalse(views[0].GetIsReadOnly("ProductName"));
				// The write goes into the view; it is submitted through the change handler
				// service, then a fresh query must return the new name.
				views[0].SetValue("ProductName", "Gugus");
				// Submit the changes in order to check that everything is working.
				serviceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
				Assert.AreEqual(context.Products.ToArray()[0].Name, "Gugus");
				// Same projection as above, but marked read-only, so writes through it must be
				// rejected.
				var readOnlyQuery = from p in context.Products select new GenericView(new InternalData[] { new InternalData(p, "Name as ProductName") }).AsReadOnly();
				GenericView[] viewsReadOnly = readOnlyQuery.ToArray();
				// The expected value is read from the live source collection, not a constant,
				// because the earlier submit may have changed it.
				Assert.AreEqual(viewsReadOnly[0].GetValue<string>("ProductName"), ((IProduct)collection[typeof(IProduct)][0]).Name);
				Assert.IsTrue(viewsReadOnly[0].GetIsReadOnly("ProductName"));
				// Only NotSupportedException sets the flag; any other exception from SetValue
				// escapes and fails the test.
				bool exceptionThrown = false;
				try {
					viewsReadOnly[0].SetValue("ProductName", "Gugus1");
				} catch (NotSupportedException) {
					exceptionThrown = true;
				}
				Assert.IsTrue(exceptionThrown);
			} finally {
				server.Stop();
			}
		}

		[TestMethod]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Application.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Internal.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Application.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void RunLinqBasedViewWithOrthogonalObjects() {
			Dictionary<Type, IList> collection;
			ObjectQueryHandler queryHandler;
			IQueryable<IProduct> products;
			IServer server;
			ServiceRegistrationLocatorService serviceLocator;
			IClient client;
			// Uses the WPF sample data instead; here the plain projection, without AsReadOnly, is
			// expected to be read-only.
			collection = SampleDataFactory.CreateWPFOrdersWithContent(2, 10);
			products = ((List<IProduct>)collection[typeof(IProduct)]).AsQueryable();
			queryHandler = new ObjectQueryHandler(new Shared.ObjectBasedDataSource(collection));
			server = WcfBasedServer.Create((id) => {
				ServiceRegistrationLocatorService locatorService = new ServiceRegistrationLocatorService();
				locatorService.RegisterService(new BackendProviderService());
				locatorService.RegisterService(new QueryHandlerLocatorService() { QueryHandler = queryHandler });
				RequestHandlerEngine handlerEngine = RequestHandlerEngine.Create(locatorService, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"), RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));
				locatorService.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });
				locatorService.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);
				return handlerEngine;
			});
			try {
				server.Start();
				serviceLocator = new ServiceRegistrationLocatorService();
				client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceLocator, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
				client.Connect();
				client.Process(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile_Server.xaml"));
				client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile.xaml"));
				serviceLocator.GetRegisteredService<global::Velrato.Core.Internal.IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);
				DH.SampleDataContext context = new DH.SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceLocator, client))));
				serviceLocator.RegisterService(new QueryHandlerLocatorService() { QueryHandler = context.QueryHandler });
				client.Process(new ResolveServicesDependenciesRequest());
				client.Process(new ResolveProcessChainDependenciesRequest());
				client.ProcessLocal(new ResolveServicesDependenciesRequest());
				client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
				client.Process(new SetupServicesRequest());
				client.ProcessLocal(new SetupServicesRequest());
				var query = from p in context.Products select new GenericView(new InternalData[] { new InternalData(p, "Name as ProductName") });
				GenericView[] views = query.ToArray();
				Assert.AreEqual(views[0].GetValue<string>("ProductName"), ((IProduct)collection[typeof(IProduct)][0]).Name);
				Assert.IsTrue(views[0].GetIsReadOnly("ProductName"));
				bool exceptionThrown = false;
				try {
					// Writing to this read-only alias must throw NotSupportedException; any other
					// exception type escapes and fails the test.
					views[0].SetValue("ProductName", "Gugus");
				} catch (NotSupportedException) {
					exceptionThrown = true;
				}
				Assert.IsTrue(exceptionThrown);
			} finally {
				server.Stop();
			}
		}

		[TestMethod]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Internal.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Client.Application.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		[DeploymentItem(@"TestSampleApplication.RequestHandler.Server.Application.xaml")]
		public void RunPendingChangesWhileLoadingAnObject() {
			Dictionary<Type, IList> collection;
			ObjectQueryHandler queryHandler;
			IQueryable<IProduct> products;
			IServer server;
			ServiceRegistrationLocatorService serviceLocator;
			IClient client;
			collection = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);
			products = ((List<IProduct>)collection[typeof(IProduct)]).AsQueryable();
			queryHandler = new ObjectQueryHandler(new Shared.ObjectBasedDataSource(collection));
			server = WcfBasedServer.Create((id) => {
				ServiceRegistrationLocatorService locatorService = new ServiceRegistrationLocatorService();
				locatorService.RegisterService(new BackendProviderService());
				locatorService.RegisterService(new QueryHandlerLocatorService() { QueryHandler = queryHandler });
				RequestHandlerEngine handlerEngine = RequestHandlerEngine.Create(locatorService, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"), RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));
				locatorService.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new ExecuteLinqQueryRequestHandler() { QueryHandler = queryHandler });
				locatorService.GetRegisteredService<IBackendProviderRegisterService>().SetBackendProvider(queryHandler);
				return handlerEngine;
			});
			try {
				server.Start();
				serviceLocator = new ServiceRegistrationLocatorService();
				client = WcfBasedClient.Create("Client 1", RequestHandlerEngine.Create(serviceLocator, RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));
				client.Connect();
				client.Process(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile_Server.xaml"));
				client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", @"CacheBasedLazyLoadProfile.xaml"));
				serviceLocator.GetRegisteredService<global::Velrato.Core.Internal.IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);
				DH.SampleDataContext context = new DH.SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(serviceLocator, client))));
				serviceLocator.RegisterService(new QueryHandlerLocatorService() { QueryHandler = context.QueryHandler });
				client.Process(new ResolveServicesDependenciesRequest());
				client.Process(new ResolveProcessChainDependenciesRequest());
				client.ProcessLocal(new ResolveServicesDependenciesRequest());
				client.ProcessLocal(new ResolveProcessChainDependenciesRequest());
				client.Process(new SetupServicesRequest());
				client.ProcessLocal(new SetupServicesRequest());
				// Deposits a pending Name change of "Gugus" for the first product, keyed by its Id
				// as a string, its concrete type and its current version; the cast assumes the
				// sample object implements IVersionedObject.
				serviceLocator.GetRegisteredService<IAppliedChangesOnObjectsCollectorService>().DepositeValueChangedByObjectIdEntry("Name", "Gugus", ((IProduct)collection[typeof(IProduct)][0]).Id.ToString(), collection[typeof(IProduct)][0].GetType(), ((IVersionedObject)collection[typeof(IProduct)][0]).GetVersion());
				// Loading the product after the deposit must return the object with the pending
				// value already applied, which the assertion below checks.
				var query = from p in context.Products select p;
				IProduct product = query.ToArray()[0];
				Assert.AreEqual(product.Name, "Gugus");
			} finally {
				server.Stop();
			}
		}
	}
}
