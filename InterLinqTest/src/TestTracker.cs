/*
 * Integration tests that run a WCF-based server in-process over generated sample orders and
 * products, connect one or two clients, change data through one client and check the result after
 * submitting. GetServer builds the server around one object query handler that its services share.
 * GetClient connects a client, loads its profiles and wires up a SampleDataContext whose queries
 * go through that client. Each test starts the server before creating clients and stops it in a
 * finally block. A change is checked in one of three ways: by querying again, by calling Refresh,
 * or from a second client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velrato.Client;
using Velrato.Client.Interfaces;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Velrato.Services;
using InterLinq.Client;
using InterLinq.Velrato;
using InterLinq.Objects;
using Shared;
using InterLinq.Server;
using Velrato.Core;
using Velrato.Server;
using InterLinq.Server.Services.Impl;
using InterLinq.Test.DH;
using Velrato.Core.Interfaces;
using Velrato.Configuration;
using Solbeno.Client.Services.Impl;
using Solbeno.Services.Interfaces;

namespace InterLinq.Test
{
	/// <summary>
	/// The class has no fields; each test builds its own server and clients.
	/// </summary>
	[TestClass]
	public class TestTracker
	{
		/// <summary>
		/// Returns a server that has not been started; callers must call Start and later Stop. The
		/// lambda passed to WcfBasedServer.Create builds the request engine from the two server
		/// XAML handler files. AmountOfProductsToCreate is passed as both size arguments of the
		/// sample data factory, so 8 gives the factory (8, 8).
		/// </summary>
		static IServer GetServer(Int32 AmountOfProductsToCreate)
		{
			var data = SampleDataFactory.CreateInterLinqOrdersWithContent(AmountOfProductsToCreate, AmountOfProductsToCreate);

			IQueryable<IProduct> data2Query = ((List<IProduct>)data[typeof(IProduct)])
				.AsQueryable();

			// This one queryHandler is given to the locator service, the LINQ query request
			// handler and the backend provider registration, so all three work on the same
			// in-memory data source.
			var queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(data));

			IServer server = WcfBasedServer.Create(serverName =>
				{
					var serverServiceLocatorService = new ServiceRegistrationLocatorService();
					serverServiceLocatorService.RegisterService<Solbeno.Server.Services.Impl.BackendProviderService>(
						new Solbeno.Server.Services.Impl.BackendProviderService());
					serverServiceLocatorService.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService
						{
							QueryHandler = queryHandler
						});
					var engine = RequestHandlerEngine.Create(serverServiceLocatorService,
															RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Application.xaml"),
															RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Server.Internal.xaml"));

					serverServiceLocatorService
						.GetRegisteredService<IAddRequestHandlerService>()
						.AddAddionalHandler(new ExecuteLinqQueryRequestHandler
							{
								QueryHandler = queryHandler
							});

					serverServiceLocatorService
						.GetRegisteredService<InterLinq.Services.Interface.IBackendProviderRegisterService>()
						.SetBackendProvider(queryHandler);

					return engine;
				});

			return server;
		}

		/// <summary>
		/// Creates, connects and prepares one client. The three out values are the client's own
		/// locator, the client itself and a data context whose queries go through that client. The
		/// steps run in a fixed order: connect, load profiles, set the remote engine, build the
		/// context, register its query handler, then resolve dependencies and run setup.
		/// </summary>
		static void GetClient(out ServiceRegistrationLocatorService clientServiceLocator,
						out IClient client,
						out SampleDataContext ctx)
		{
			clientServiceLocator = new ServiceRegistrationLocatorService();

			// A new Guid in the name keeps two clients in the same test distinct.
			client = WcfBasedClient.Create("Client: " + Guid.NewGuid(),
										RequestHandlerEngine.Create(clientServiceLocator,
																	RequestHandlerLoader.Load("TestSampleApplication.RequestHandler.Client.Internal.xaml")));

			client.Connect();

			// Profile loading, dependency resolution and service setup are each sent once through
			// Process and once through ProcessLocal; here the two calls load different profile
			// files.
			client.Process(new global::Velrato.Profiles.WPF.WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile_Server.xaml"));
			client.ProcessLocal(new global::Velrato.Profiles.WPF.WpfBasedProfileLoadRequest("Profile", "CacheBasedLazyLoadProfile.xaml"));

			// The client itself is set as the remote engine in this client's locator.
			clientServiceLocator.GetRegisteredService<global::Velrato.Core.Internal.IRequestRemoteHandlerEngineLocatorService>()
				.SetRemoteEngine(client);

			// Queries from the context pass through InterLinqQueryHandler, then
			// InterLinqQueryProvider, then a gateway built on this locator and client.
			ctx = new InterLinq.Test.DH.SampleDataContext(new InterLinqQueryHandler(new InterLinqQueryProvider(new VelratoBasedLinqQueryGateway(clientServiceLocator, client))));

			// The context's query handler is registered before the dependency resolution and setup
			// requests below are processed.
			clientServiceLocator.RegisterService<QueryHandlerLocatorService>(new QueryHandlerLocatorService
				{
					QueryHandler = ctx.QueryHandler
				});

			client.Process(new ResolveServicesDependenciesRequest());
			client.Process(new global::Velrato.ProcessChains.Interfaces.ResolveProcessChainDependenciesRequest());

			client.ProcessLocal(new ResolveServicesDependenciesRequest());
			client.ProcessLocal(new global::Velrato.ProcessChains.Interfaces.ResolveProcessChainDependenciesRequest());

			client.Process(new global::Solbeno.Services.Interfaces.Requests.SetupServicesRequest());
			client.ProcessLocal(new global::Solbeno.Services.Interfaces.Requests.SetupServicesRequest());
		}

		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void TestListIsReplaced()
		{
			// With 8, the sample data factory receives (8, 8).
			IServer server = GetServer(8);
			try
			{
				var measurements = new Utils.PerformanceMeasurements();

				server.Start();

				ServiceRegistrationLocatorService clientServiceLocator;
				IClient client;
				SampleDataContext ctx;
				GetClient(out clientServiceLocator, out client, out ctx);

				// Takes the first order; the test requires its positions to be an ObservableList
				// before adding to it.
				var firstOrder = ctx.Orders.ToArray()[0];
				Assert.IsTrue(firstOrder.OrderPositions is ObservableList<IOrderPosition>);
				var list = firstOrder.OrderPositions as ObservableList<IOrderPosition>;
				list.Add(new InterLinqOrderPosition(10, ctx.Products.ToArray()[0])
					{
						AttachedServiceLocatorService = clientServiceLocator
					});
				// Index 0 is an existing position if the order already had entries, otherwise it
				// is the one just added; its count becomes 999 before submitting.
				firstOrder.OrderPositions[0].Count = 999;
				clientServiceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
				// Orders are queried again after submitting, and each position is compared by
				// index on Id and Count. The loop runs over the local list's length, so the
				// reloaded list must be at least that long or indexing fails.
				var orders = ctx.Orders.ToArray();
				var reloadedFirstOrder = orders[0];
				for (var i = 0;i < firstOrder.OrderPositions.Count;i++)
				{
					Assert.AreEqual(firstOrder.OrderPositions[i].Id, reloadedFirstOrder.OrderPositions[i].Id);
					Assert.AreEqual(firstOrder.OrderPositions[i].Count, reloadedFirstOrder.OrderPositions[i].Count);
				}
			}
			finally
			{
				// Stopping in finally releases the server even when an assertion throws.
				server.Stop();
			}
		}

		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void TestListIsReplacedLazyLoading()
		{
		}

		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void TestReload()
		{
			// Two clients are connected to the same server, and each loads the first product on
			// its own.
			IServer server = GetServer(1);
			try
			{
				server.Start();

				ServiceRegistrationLocatorService clientServiceLocator;
				IClient client;
				SampleDataContext ctx;

				ServiceRegistrationLocatorService clientServiceLocator2;
				IClient client2;
				SampleDataContext ctx2;

				GetClient(out clientServiceLocator, out client, out ctx);

				GetClient(out clientServiceLocator2, out client2, out ctx2);

				IProduct p1 = ctx.Products.ToArray()[0];
				IProduct p2 = ctx2.Products.ToArray()[0];

				Assert.IsTrue(p1.Name == p2.Name);

				// Load new session
				string name = Guid.NewGuid().ToString();
				// A fresh Guid string gives p1 a name different from p2's.
				p1.Name = name;
				clientServiceLocator.GetRegisteredService<IChangeHandlerService>()
					.SubmitChanges();

				// Submitting from the first client leaves the second client's loaded object
				// unchanged; only Refresh below brings the new name over.
				Assert.IsFalse(p1.Name == p2.Name);

				clientServiceLocator2.GetRegisteredService<IChangeHandlerService>()
					.Refresh(p2);

				Assert.IsTrue(p1.Name == p2.Name);

			}
			finally
			{
				server.Stop();
			}
		}

		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void TestOTInsert()
		{
			IServer server = GetServer(1);
			try
			{
				server.Start();

				ServiceRegistrationLocatorService clientServiceLocator;
				IClient client;
				SampleDataContext ctx;

				ServiceRegistrationLocatorService clientServiceLocator2;
				IClient client2;
				SampleDataContext ctx2;

				GetClient(out clientServiceLocator, out client, out ctx);

				GetClient(out clientServiceLocator2, out client2, out ctx2);

				// The product count is read through the first client before the insert and through
				// the second client after submitting; the second count must be exactly one higher.
				int count = ctx.Products.ToArray().Count();

				// Load new session
				var product = new InterLinqProduct("TEST", 1);
				clientServiceLocator.GetRegisteredService<IChangeHandlerService>()
					.InsertOnSubmit(product);
				clientServiceLocator.GetRegisteredService<IChangeHandlerService>()
					.SubmitChanges();

				int count2 = ctx2.Products.ToArray().Count();
				Assert.IsTrue(count2 == count + 1);
			}
			finally
			{
				server.Stop();
			}
		}


		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
		public void TestOTInsertOverExistingObject()
		{
			IServer server = GetServer(1);
			try
			{
				server.Start();

				ServiceRegistrationLocatorService clientServiceLocator;
				IClient client;
				SampleDataContext ctx;

				GetClient(out clientServiceLocator, out client, out ctx);

				IOrder order = ctx.Orders.ToArray()[0];

				int count = order.OrderPositions.Count();

				order.OrderPositions.Add(new InterLinqOrderPosition(99, ctx.Products.ToArray()[0]));

				clientServiceLocator.GetRegisteredService<IChangeHandlerService>()
					.SubmitChanges();

				ServiceRegistrationLocatorService clientServiceLocator2;
				IClient client2;
				SampleDataContext ctx2;

				// The second client is created only after submitting, so its first query of orders
				// reads the saved change.
				GetClient(out clientServiceLocator2, out client2, out ctx2);

				IOrder order2 = ctx2.Orders.ToArray()[0];
				int count2 = order2.OrderPositions.Count();


				Assert.IsTrue(count2 == count + 1);
			}
			finally
			{
				server.Stop();
			}

		}


		[TestMethod, DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml"),
		 DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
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

				IOrder order = ctx.Orders.ToArray()[0];

				int count = order.OrderPositions.Count();

				// Removes the first position; the fresh client created later must see one position
				// fewer.
				order.OrderPositions.RemoveAt(0);

				clientServiceLocator.GetRegisteredService<IChangeHandlerService>()
					.SubmitChanges();

				ServiceRegistrationLocatorService clientServiceLocator2;
				IClient client2;
				SampleDataContext ctx2;

				GetClient(out clientServiceLocator2, out client2, out ctx2);

				IOrder order2 = ctx2.Orders.ToArray()[0];
				int count2 = order2.OrderPositions.Count();


				Assert.IsTrue(count2 == count - 1);
			}
			finally
			{
				server.Stop();
			}

		}


		[TestMethod]
		public void TestListIsReplacedCacheBased()
		{
		}
	}
}
