/*
 * Runs a server over in-memory sample orders on a fixed TCP endpoint, connects several clients to
 * it, and checks how concurrent edits to the same products are handled. TestVersioning expects a
 * stale submit to throw a version conflict and a refreshed client to submit cleanly.
 * TestConflictResolution registers conflict handlers and checks what they receive on submit and on
 * refresh. RunRaceConditions runs writer and reader threads against one server, with the `stop`
 * field shared between the test thread and every worker. Each test starts its server inside try
 * and stops it in finally, so the endpoint is released before the next test binds the same
 * address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using InterLinq.Client;
using InterLinq.Objects;
using Shared;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Server;
using Velrato.Client.Interfaces;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;
using InterLinq.Base;
using Velrato.Diagnostics.Interfaces;

namespace InterLinq.Test
{
    [TestClass()]
    public class TestConcurrency
    {
        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        public void TestVersioning()
        {
          // Each test builds its own sample data and query handler, and the one handler is passed
          // as both handler arguments of the server.
          Dictionary<Type, System.Collections.IList> linqData = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);
          ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(linqData));

          // The clients below connect to this same net.tcp address, so the address here and in the
          // client factory calls must stay in step.
          IServer server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler, "TestSampleApplication.RequestHandler.Server.Internal.xaml", "TestSampleApplication.RequestHandler.Server.Application.xaml", "net.tcp://localhost:9876/InterLinqService");

          try
          {
            server.Start();

            ClientContext ctx1;
            IServiceLocatorService serviceLocator1;
            // Three independent clients, each with its own context and service locator, so each
            // holds its own copy of the product it reads.
            GetClient(out ctx1, out serviceLocator1);

            ClientContext ctx2;
            IServiceLocatorService serviceLocator2;
            GetClient(out ctx2, out serviceLocator2);

            ClientContext ctx3;
            IServiceLocatorService serviceLocator3;
            GetClient(out ctx3, out serviceLocator3);


            // The Select is an identity projection; First throws if the server returns no
            // products.
            IProduct data1 = ctx1.GetData<IProduct>().Select(o => o).First();
            IProduct data2 = ctx2.GetData<IProduct>().Select(o => o).First();
            IProduct data3 = ctx3.GetData<IProduct>().Select(o => o).First();

            // Both ctx1 and ctx2 edit the same product before either submits; ctx1 submits first,
            // and its second submit moves the server version on again.
            data1.Name = "Changed by CTX1";
            data2.Name = "Changed by CTX2";
            serviceLocator1.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

            data1.Name = "Changed by CTX1 2nd time";
            serviceLocator1.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

            try
            {
              // ctx2 still carries the version it originally read, so this submit is expected to
              // throw; if it does not, the exception from Assert.Fail lands in the catch below,
              // where the message check fails, so the test still fails.
              serviceLocator2.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
              Assert.Fail("Submit a change of a request already change in the meantime should throw an exception");
            }
            catch (Exception ex)
            {
              // The message is compared exactly, so any change to the server's conflict text
              // breaks this test.
              Assert.IsTrue(ex.Message == "Version Conflict! Can not update object.");

              // Lets do a Refresh here!
              try
              {
                // ctx3 read the same first version but changed nothing; Refresh brings its copy up
                // to the server's current version, so the edit and submit that follow are expected
                // to succeed.
                serviceLocator3.GetRegisteredService<IChangeHandlerService>().Refresh<IProduct>(data3);
                data3.Name = "Changed by CTX3";
                serviceLocator3.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
              }
              catch (Exception refExc)
              {
                Assert.Fail(refExc.Message);
              }
            }
          }
          finally
          {
            server.Stop();
          }
        }

      
        /// <summary>
        /// Creates a client with the cache-based lazy-load profiles and a unique id from a new
        /// Guid; the IClient itself is discarded and only the context and service locator are
        /// returned.
        /// </summary>
        private static void GetClient(out ClientContext ctx, out IServiceLocatorService serviceLocator)
        {
          IClient client;
          InterLinqClientFactory.CreateVelratoClientForInterlinq("TestSampleApplication.RequestHandler.Client.Internal.xaml", "CacheBasedLazyLoadProfile_Server.xaml", "CacheBasedLazyLoadProfile.xaml", "Client with id:" + Guid.NewGuid(), "net.tcp://localhost:9876/InterLinqService", out client, out ctx, out serviceLocator);
        }

        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        public void TestConflictResolution()
        {
          Dictionary<Type, System.Collections.IList> linqData = SampleDataFactory.CreateInterLinqOrdersWithContent(2,10);
          ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(linqData));

          IServer server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler, "TestSampleApplication.RequestHandler.Server.Internal.xaml", "TestSampleApplication.RequestHandler.Server.Application.xaml", "net.tcp://localhost:9876/InterLinqService");

          try
          {
            server.Start();

            IClient client1;
            ClientContext ctx1;
            IServiceLocatorService serviceLocator1;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("TestSampleApplication.RequestHandler.Client.Internal.xaml", "CacheBasedLazyLoadProfile_Server.xaml", "CacheBasedLazyLoadProfile.xaml", "Client with id:" + Guid.NewGuid(), "net.tcp://localhost:9876/InterLinqService", out client1, out ctx1, out serviceLocator1);

            IClient client2;
            ClientContext ctx2;
            IServiceLocatorService serviceLocator2;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("TestSampleApplication.RequestHandler.Client.Internal.xaml", "CacheBasedLazyLoadProfile_Server.xaml", "CacheBasedLazyLoadProfile.xaml", "Client with id:" + Guid.NewGuid(), "net.tcp://localhost:9876/InterLinqService", out client2, out ctx2, out serviceLocator2);

            // Starting from Update and null lets the assertions before the first submit show that
            // no handler has run yet.
            EAction conflictClientActionClient1 = EAction.Update;
            object conflictClient1VersionClient1 = null;
            object conflictClient1VersionServer1 = null;

            EAction conflictClientActionClient2 = EAction.Update;
            object conflictClient1VersionClient2 = null;
            object conflictClient1VersionServer2 = null;


            // Records the client and server names and the action that raised the conflict, then
            // resolves it by taking the server's copy.
            serviceLocator1.GetRegisteredService<IChangeHandlerService>().ConflictDetectionHandler += delegate(EAction oncurredByDoingAction, object clientVersion, object serverVersion, out object resolvedObject)
            {
              conflictClient1VersionClient1 = (clientVersion as IProduct).Name;
              conflictClient1VersionServer1 = (serverVersion as IProduct).Name;
              conflictClientActionClient1 = oncurredByDoingAction;
              resolvedObject = serverVersion; // "Default behaviour"
            };

            serviceLocator2.GetRegisteredService<IChangeHandlerService>().ConflictDetectionHandler += delegate(EAction oncurredByDoingAction, object clientVersion, object serverVersion, out object resolvedObject)
            {
              conflictClient1VersionClient2 = (clientVersion as IProduct).Name;
              conflictClient1VersionServer2 = (serverVersion as IProduct).Name;
              conflictClientActionClient2 = oncurredByDoingAction;
              resolvedObject = serverVersion; // "Default behaviour"
            };



            // FirstOrDefault returns null when there are no products, which would throw on the
            // assignment below.
            IProduct dataClient1 = ctx1.GetData<IProduct>().FirstOrDefault();
            IProduct dataClient2 = ctx2.GetData<IProduct>().FirstOrDefault();

            dataClient1.Name = "ChangedOnClient1";
            dataClient2.Name = "ChangedOnClient2";

            // Editing local copies alone raises no conflict callback.
            Assert.IsNull(conflictClient1VersionClient1);
            Assert.IsNull(conflictClient1VersionServer1);
            Assert.IsNull(conflictClient1VersionClient2);
            Assert.IsNull(conflictClient1VersionServer2);

            // Client1 submits first and wins; client2's submit then conflicts, so its handler sees
            // Update with client name "ChangedOnClient2" and server name "ChangedOnClient1".
            serviceLocator1.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
            serviceLocator2.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

            Assert.IsTrue(conflictClient1VersionClient2.ToString() == "ChangedOnClient2");
            Assert.IsTrue(conflictClient1VersionServer2.ToString() == "ChangedOnClient1");
            Assert.IsTrue(conflictClientActionClient2 == EAction.Update);

            // Because the handler returned serverVersion, client2's object now carries the
            // server's name.
            Assert.IsTrue(dataClient2.Name == "ChangedOnClient1"); // Even when ChangedOnClient2 is not submitted the object has already changed on client 2

            // Now do a second change
            dataClient2.Name = "ChangedOnClient2_Version2";
            // Refresh over an unsubmitted local edit also calls the handler, this time with
            // EAction.Refresh, and again resolves to the server's copy.
            serviceLocator2.GetRegisteredService<IChangeHandlerService>().Refresh<IProduct>(dataClient2);

            Assert.IsTrue(conflictClient1VersionClient2.ToString() == "ChangedOnClient2_Version2");
            Assert.IsTrue(conflictClient1VersionServer2.ToString() == "ChangedOnClient1");
            Assert.IsTrue(conflictClientActionClient2 == EAction.Refresh);
            Assert.IsTrue(dataClient2.Name == "ChangedOnClient1"); // Even when changes are not submitted the object has already changed on client 2

            // Client1 made the latest server change, so its copy is still current.
            Assert.IsFalse(serviceLocator1.GetRegisteredService<IChangeHandlerService>().IsThereaNewVersionAvailableForThisObject(dataClient1));

            dataClient2.Name = "ChangedOnClient2_Version3";
            // Client2 now submits from its refreshed version, after which client1's copy is
            // reported as out of date.
            serviceLocator2.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

            Assert.IsTrue(serviceLocator1.GetRegisteredService<IChangeHandlerService>().IsThereaNewVersionAvailableForThisObject(dataClient1));
          }
          finally
          {
            server.Stop();
          }

        }


        [TestMethod]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Application.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Server.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Internal.xaml")]
        [DeploymentItem("TestSampleApplication.RequestHandler.Client.Application.xaml")]
        public void RunRaceConditions()
        {
          Dictionary<Type, System.Collections.IList> linqData = SampleDataFactory.CreateInterLinqOrdersWithContent(2, 10);
          ObjectQueryHandler queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(linqData));

          IServer server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler, "TestSampleApplication.RequestHandler.Server.Internal.xaml", "TestSampleApplication.RequestHandler.Server.Application.xaml", "net.tcp://localhost:9876/InterLinqService");

          try
          {
            server.Start();

            // The names are set directly in the server's source list, so readers start from
            // products that all share one name.
            System.Collections.IList productList = linqData[typeof(IProduct)];
            foreach (IProduct product in productList)
            {
              product.Name = "Product";
            }

            // The first argument is the count above which a writer deletes 30 products, and the
            // second is how many it inserts otherwise; w1, for example, inserts 5 per pass until
            // there are more than 200 products.
            Thread w1 = GetWriterThread(200, 5);
            Thread w2 = GetWriterThread(150, 2);
            Thread w3 = GetWriterThread(150, 3);
            List<Thread> writers = new List<Thread>();
            for (int j = 0; j < 10; j++)
            {
              writers.Add(GetWriterThread(100, 100));
            }

            Thread r1 = GetReaderThread();
            Thread r2 = GetReaderThread();
            Thread r3 = GetReaderThread();

            w1.Start();
            w2.Start();
            w3.Start();
            r1.Start();
            r2.Start();
            r3.Start();

            // The ten bulk writers start 100 ms apart, so their clients connect one after another.
            foreach (Thread t in writers)
            {
              t.Start();
              Thread.Sleep(100);
            }

            // Lets all threads run for 200000 ms, about 200 seconds, before they are told to stop.
            Thread.Sleep(200000);

            // The threads only check this flag at the top of their loop, so each is waited for
            // before the server stops.
            stop = true;
            foreach (Thread t in writers.Concat(new[] { w1, w2, w3, r1, r2, r3 }))
            {
              t.Join();
            }
          }
          finally
          {
            server.Stop();
          }

        }
        /// <summary>
        /// Set by the test thread to end every worker loop; each worker reads it only at the top of
        /// an iteration.
        /// </summary>
        private Boolean stop = false;

        /// <summary>
        /// Builds an unstarted writer thread with its own cacheless client, so every pass reads
        /// fresh data from the server.
        /// </summary>
        private Thread GetWriterThread(int deleteAboveCount, int insertCount)
        {
          Thread writer = new Thread(delegate()
          {
            IClient client;
            ClientContext ctx;
            IServiceLocatorService serviceLocator;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("TestSampleApplication.RequestHandler.Client.Internal.xaml", "CachelessProfile_Server.xaml", "CachelessProfile.xaml", "Client with id:" + Guid.NewGuid(), "net.tcp://localhost:9876/InterLinqService", out client, out ctx, out serviceLocator);
            while (!stop)
            {
              string newString = Guid.NewGuid().ToString();
              // All products are renamed to one new Guid string, so a single submit leaves every
              // product with the same name.
              IProduct[] data = ctx.GetData<IProduct>().ToArray();
              foreach (IProduct p in data)
              {
                p.Name = newString;
              }

              // deleteAboveCount is at least 100 in every call here, so a list long enough to
              // delete from always has indices 0 to 29; for example, 201 products with a limit of
              // 200 leave 171.
              if (data.Length > deleteAboveCount)
              {
                for (var i = 0; i < 30; i++)
                {
                  serviceLocator.GetRegisteredService<IChangeHandlerService>().DeleteOnSubmit(data[i]);
                }
              }
              else
              {
                for (var i = 0; i < insertCount; i++)
                {
                  // Inserted products take the same name as the renamed ones, which keeps the
                  // names uniform after the submit.
                  serviceLocator.GetRegisteredService<IChangeHandlerService>().InsertOnSubmit(new InterLinqProduct(newString, 10));
                }
              }
              // Renames, deletes and inserts go to the server together in one submit per pass.
              serviceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();
            }
          });
          return writer;
        }
      
        /// <summary>
        /// Builds an unstarted reader thread with its own cacheless client that checks every
        /// product read in one pass has the same name.
        /// </summary>
        private Thread GetReaderThread()
        {
          Thread reader = new Thread(delegate()
          {
            IClient client;
            ClientContext ctx;
            IServiceLocatorService serviceLocator;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("TestSampleApplication.RequestHandler.Client.Internal.xaml", "CachelessProfile_Server.xaml", "CachelessProfile.xaml", "Client with id:" + Guid.NewGuid(), "net.tcp://localhost:9876/InterLinqService", out client, out ctx, out serviceLocator);
            while (!stop)
            {
              IProduct[] data = ctx.GetData<IProduct>().ToArray();
              String value = String.Empty;
              foreach (IProduct p in data)
              {
                // The first non-empty name becomes the reference, and each later product must
                // match it.
                if (String.IsNullOrEmpty(value))
                {
                  value = p.Name;
                }
                else
                {
                  Assert.AreEqual(p.Name, value);
                }
              }
              // Logs the common name found on each pass.
              global::Velrato.Diagnostics.Interfaces.Logger.WriteInformation("All objects are set to:" + value);
            }
          });
          return reader;
        }


    }
}
