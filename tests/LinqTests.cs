/*
 * Integration tests of LINQ queries sent from a client to a server in the same process. The class
 * starts one server before any test and stops it after all of them, and every test queries through
 * the shared ClientContext. Results are compared after ToArray has materialized them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using InterLinq;
using InterLinq.Client;
using InterLinq.Objects;
using Shared;
using Shared.DataObjects;
using Velrato.Client.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Server;

namespace Tests
{
    /// <summary>
    /// One server over Shared's persons and cars (one car owned by nobody among them), one client
    /// built by InterLinqClientFactory; the queries run on the server.
    /// </summary>
    [TestClass]
    public class LinqTests
    {
        /// <summary>
        /// Differs from the ports the other test classes listen on.
        /// </summary>
        private const string Address = "net.tcp://localhost:9881/InterLinqService";

        private static IServer s_server;
        private static ClientContext s_context;

        [ClassInitialize]
        public static void StartServerAndConnect(TestContext testContext)
        {
            // Lists keyed by element type. GetData<T> is answered from the list under T, and a
            // type with no list fails on the server.
            var data = new Dictionary<Type, IList>
                {
                    { typeof(Person), new List<Person> { new Person { Name = "Anna" }, new Person { Name = "Bert" }, new Person { Name = "Cleo" } } },
                    { typeof(Car), new List<Car> { new Car { Name = "Golf", OwnedByPerson = "Anna" }, new Car { Name = "Polo", OwnedByPerson = "Bert" }, new Car { Name = "Mini", OwnedByPerson = "Zoe" } } }
                };
            var queryHandler = new ObjectQueryHandler(new ObjectBasedDataSource(data));
            // Takes the server-side handler files and the address. The client below connects to
            // the same address with a new Guid in its id, so it gets a session of its own.
            s_server = InterLinqServer.GetVelratoServerForInterLinq(queryHandler, queryHandler,
                "RequestHandlerConfiguration.Server.Internal.xml", "RequestHandlerConfiguration.Server.Application.xml", Address);
            s_server.Start();
            try
            {
                IClient client;
                IServiceLocatorService serviceLocator;
                InterLinqClientFactory.CreateVelratoClientForInterlinq("RequestHandlerConfiguration.Client.xml", "LINQServicesFull.Profile.Server.xml", "LINQServicesFull.Profile.Client.xml",
                    "Linq client " + Guid.NewGuid(), Address, out client, out s_context, out serviceLocator);
            }
            catch
            {
                // Stops the server before the failure is rethrown, so its listener does not stay
                // open.
                s_server.Stop();
                throw;
            }
        }

        [ClassCleanup]
        public static void StopServer()
        {
            s_server.Stop();
        }

        [TestMethod]
        public void GetDataListsThePersons()
        {
            CollectionAssert.AreEquivalent(new[] { "Anna", "Bert", "Cleo" }, s_context.GetData<Person>().ToArray().Select(p => p.Name).ToArray());
            // No list is kept for string. The server's failure message reaches the client
            // unchanged as the exception's message.
            Assert.AreEqual("could not found data for type: System.String", Assert.ThrowsException<Exception>(() => s_context.GetData<string>().ToArray()).Message);
        }

        [TestMethod]
        public void WhereWithACapturedValue()
        {
            string letter = "e";
            // The captured local travels with the query, and two of the three names contain e.
            CollectionAssert.AreEquivalent(new[] { "Bert", "Cleo" }, s_context.GetData<Person>().Where(p => p.Name.Contains(letter)).ToArray().Select(p => p.Name).ToArray());
        }

        [TestMethod]
        public void OrderByWithSkipAndTake()
        {
            // The three car names sort into one order. Skip 0 and Take 2 yield the first two
            // names; Skip 2 and Take 2 yield only the third, because only one is left.
            CollectionAssert.AreEqual(new[] { "Golf", "Mini" }, s_context.GetData<Car>().OrderBy(c => c.Name).Skip(0).Take(2).ToArray().Select(c => c.Name).ToArray());
            CollectionAssert.AreEqual(new[] { "Polo" }, s_context.GetData<Car>().OrderBy(c => c.Name).Skip(2).Take(2).ToArray().Select(c => c.Name).ToArray());
        }

        [TestMethod]
        public void CountSingleAndFirstOrDefault()
        {
            Assert.AreEqual(3, s_context.GetData<Car>().Count());
            // With no match the answer is null, which the transport sends as an empty byte array
            // and turns back into null.
            Assert.IsNull(s_context.GetData<Car>().FirstOrDefault(c => c.Name == "Beetle"));
            Assert.AreEqual("Anna", s_context.GetData<Car>().Single(c => c.Name == "Golf").OwnedByPerson);
        }

        [TestMethod]
        public void AQueryByADerivedTypeWaitsForAnAddInProgress()
        {
            // Runs without the server. One string is stored under object, and a query for string,
            // a derived type, has to find it there.
            var source = new ObjectBasedDataSource(new Dictionary<Type, IList> { { typeof(object), new List<object> { "a" } } });
            // Holding the writer lock blocks the query, which has still not finished after 300 ms.
            // Once b is added and the lock is released, it counts both strings: 2.
            source.Lock.AcquireWriterLock(-1);
            var query = System.Threading.Tasks.Task.Run(() => source.GetObjects<string>().Count());
            Assert.IsFalse(query.Wait(300));
            source.AddObject<object>("b");
            source.Lock.ReleaseWriterLock();
            Assert.AreEqual(2, query.Result);
        }
    }
}
