/*
 * One test starts the server program and connects a client the way the client program does. It
 * then steps through authentication, plain queries, a join into typed views, a submitted change
 * read back by a second client, and a request run first on the server and then locally.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Client;
using InterLinq.Client;
using InterLinq.Views;
using Shared.DataObjects;
using Shared.Handler;
using Solbeno.Services.Interfaces;
using Velrato.Client.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Security.UserPassword.Interfaces;
using Velrato.Server;

namespace Tests
{
    /// <summary>
    /// The server program's own setup, and the steps of the client program's Main before its
    /// dialog, with the file names both programs use.
    /// </summary>
    [TestClass]
    public class ProgramTests
    {
        private const string Address = "net.tcp://localhost:9885/InterLinqService";

        /// <summary>
        /// Each call puts a new Guid into the client id, so the server opens a separate session and
        /// engine for it.
        /// </summary>
        private static ClientContext CreateClient(out IClient client, out IServiceLocatorService serviceLocator)
        {
            ClientContext context;
            InterLinqClientFactory.CreateVelratoClientForInterlinq("RequestHandlerConfiguration.Client.xml",
                "LINQServicesFull.Profile.Server.xml", "LINQServicesFull.Profile.Client.xml",
                "Client with id:" + Guid.NewGuid(), Address, out client, out context, out serviceLocator);
            return context;
        }

        [TestMethod]
        public void TheClientProgramsStepsWorkAgainstTheServerProgram()
        {
            IServer server = Server.Program.CreateServer(Address);
            server.Start();
            try
            {
                IClient client;
                IServiceLocatorService serviceLocator;
                ClientContext context = CreateClient(out client, out serviceLocator);

                // The administrator credentials the server program is set up with have to
                // authenticate.
                Assert.IsTrue(serviceLocator.GetRegisteredService<IUsernamePasswordAuthenticationService>().Authenticate("Administrator", "<password>"));
                CollectionAssert.AreEquivalent(new[] { "Alice", "Bob", "Carol" }, context.GetData<Person>().ToArray().Select(p => p.Name).ToArray());
                CollectionAssert.AreEquivalent(new[] { "Beetle", "Golf", "Polo", "Mini" }, context.GetData<Car>().ToArray().Select(c => c.Name).ToArray());

                // Joins cars to persons by owner name. Each GenericView renames the two Name
                // fields to CarName and PersonName, which the typed view reads, and a car whose
                // owner is not among the persons drops out.
                CarsAndtheirOwnerView[] views = context.GetData<Car>().Join(context.GetData<Person>(), c => c.OwnedByPerson, p => p.Name,
                    (c, p) => new GenericView(new InternalData(c, "Name as CarName"), new InternalData(p, "Name as PersonName"))).ToArray()
                    .AsTypedCollectionOf<CarsAndtheirOwnerView>().ToArray();
                CollectionAssert.AreEquivalent(new[] { "Beetle/Alice", "Golf/Bob", "Polo/Carol" }, views.Select(v => v.CarName + "/" + v.PersonName).ToArray());

                foreach (CarsAndtheirOwnerView view in views)
                {
                    // Reversing each joined car's name makes three pending changes; the car that
                    // was not joined stays untouched.
                    view.CarName = new string(view.CarName.ToCharArray().Reverse().ToArray());
                }
                serviceLocator.GetRegisteredService<IChangeHandlerService>().SubmitChanges();

                IClient otherClient;
                IServiceLocatorService otherServiceLocator;
                // A second client with its own session reads the reversed names, so the change
                // reached the server's data and not just the first client.
                CollectionAssert.AreEquivalent(new[] { "elteeB", "floG", "oloP", "Mini" },
                    CreateClient(out otherClient, out otherServiceLocator).GetData<Car>().ToArray().Select(c => c.Name).ToArray());

                // Process runs the request on this client's engine on the server: 100 × 200 gives
                // 20000.0.
                Assert.AreEqual(20000.0, client.Process(new MultiplyRequest { Number1 = 100, Number2 = 200 }));
                // The handler is added to the client's local engine, after which ProcessLocal
                // answers the same request there.
                serviceLocator.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new MultiplyRequestHandler());
                Assert.AreEqual(20000.0, client.ProcessLocal(new MultiplyRequest { Number1 = 100, Number2 = 200 }));
            }
            finally
            {
                // Stops the server even when an assertion fails, which frees the port.
                server.Stop();
            }
        }
    }
}
