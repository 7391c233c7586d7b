/*
 * Integration tests that run a net.tcp server and its clients in one process. Each test builds a
 * server with CreateServer, connects clients with CreateClient, sends requests and stops the
 * server in a finally block. Process sends a request to the server's engine for that client, and
 * ProcessLocal sends it to the client's own engine. The server's factory appends the client id to
 * a list each time it builds an engine. Tests count those entries to tell whether a request reused
 * a session's engine or caused a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Shared.Handler;
using Solbeno.Services.Interfaces.Requests;
using Velrato.Client;
using Velrato.Client.Interfaces;
using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.ProcessChains.Interfaces;
using Velrato.Profiles.WPF;
using Velrato.Security.UserPassword.Interfaces;
using Velrato.Server;
using Velrato.Services;
using Velrato.Session.Interfaces;
using Velrato.Session.Services;

namespace Velrato.Test
{
    [TestClass]
    public class WcfTests
    {
        /// <summary>
        /// The server and every client use this one fixed address, so only one server can be
        /// running on it at a time.
        /// </summary>
        private const string Address = "net.tcp://localhost:9877/WcfTests";

        /// <summary>
        /// Each client's engine answers with the server handler file and holds a session timeout
        /// service; the factory notes every client id it makes an engine for.
        /// </summary>
        private static IServer CreateServer(List<string> clientIds, TimeSpan sessionCloseTimeout)
        {
            // The lambda shares the caller's clientIds list, which the tests read only after their
            // requests have returned.
            return WcfBasedServer.Create(clientId =>
            {
                // The id is appended before the engine is built, so it is recorded even if loading
                // the handler file throws.
                clientIds.Add(clientId);
                var serviceLocator = new ServiceRegistrationLocatorService();
                // Each engine holds its own timeout service; the last test shortens this value to
                // two seconds to watch an idle session being dropped.
                serviceLocator.RegisterService(new SessionTimeoutHandlerService { SessionCloseTimeout = sessionCloseTimeout });
                return RequestHandlerEngine.Create(serviceLocator, RequestHandlerLoader.Load("Wcf.RequestHandler.Server.xaml"));
            }, Address);
        }

        /// <summary>
        /// Connects a client whose own engine uses the client handler file and whose services reach
        /// the server through the client.
        /// </summary>
        private static IClient CreateClient(string clientId, ServiceRegistrationLocatorService serviceLocator)
        {
            IClient client = WcfBasedClient.Create(clientId, RequestHandlerEngine.Create(serviceLocator, RequestHandlerLoader.Load("RequestHandlerConfiguration.Client.xml")), Address);
            client.Connect();
            // The locator is the one handed to the client's engine, so the remote-engine service
            // fetched here is the one its services use. Pointing it at the client sends their
            // requests over this connection.
            serviceLocator.GetRegisteredService<IRequestRemoteHandlerEngineLocatorService>().SetRemoteEngine(client);
            return client;
        }

        [TestMethod]
        public void EachClientIsServedByItsOwnEngine()
        {
            var clientIds = new List<string>();
            IServer server = CreateServer(clientIds, TimeSpan.FromMinutes(30));
            try
            {
                server.Start();
                // More clients held open at once than the ten sessions Mono's host admits by default.
                string[] ids = Enumerable.Range(1, 12).Select(i => "Client " + i).ToArray();
                // Each client gets a fresh locator, so no services are shared between clients.
                IClient[] clients = ids.Select(id => CreateClient(id, new ServiceRegistrationLocatorService())).ToArray();

                for (int i = 0; i < clients.Length; i++)
                {
                    // Client index i asks for 2 × i, so index 5 ("Client 6") expects 10.0. The
                    // expected value is a double compared as object, so the reply must be a boxed
                    // double; a boxed int 10 would not be Equal.
                    Assert.AreEqual(2.0 * i, clients[i].Process(new MultiplyRequest { Number1 = 2, Number2 = i }));
                }
                Assert.AreEqual(42.0, clients[0].Process(new MultiplyRequest { Number1 = 6, Number2 = 7 }));

                // The second request of client 1 goes to the engine made for its first.
                CollectionAssert.AreEqual(ids, clientIds);
            }
            finally
            {
                // Stopping in finally releases the address even when an assertion fails, so the
                // next test can start its own server.
                server.Stop();
            }
        }

        [TestMethod]
        public void RequestIsAnsweredRemotelyAndByAHandlerAddedOnTheClient()
        {
            IServer server = CreateServer(new List<string>(), TimeSpan.FromMinutes(30));
            try
            {
                server.Start();
                var serviceLocator = new ServiceRegistrationLocatorService();
                IClient client = CreateClient("Client 1", serviceLocator);

                // 100 × 200 = 20000.0 is answered by the server, before any handler has been added
                // on the client.
                Assert.AreEqual(20000.0, client.Process(new MultiplyRequest { Number1 = 100, Number2 = 200 }));

                // The handler goes into the client's own engine through the locator that engine
                // was built with. ProcessLocal then answers the same request without the server.
                serviceLocator.GetRegisteredService<IAddRequestHandlerService>().AddAddionalHandler(new MultiplyRequestHandler());
                Assert.AreEqual(20000.0, client.ProcessLocal(new MultiplyRequest { Number1 = 100, Number2 = 200 }));
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod]
        public void ServerExceptionReachesTheCallerWithItsMessage()
        {
            IServer server = CreateServer(new List<string>(), TimeSpan.FromMinutes(30));
            try
            {
                server.Start();
                IClient client = CreateClient("Client 1", new ServiceRegistrationLocatorService());

                // ThrowsException<Exception> matches only the exact type Exception, not a
                // subclass. The server's failure therefore reaches the caller as a plain Exception
                // carrying the server's message.
                var exception = Assert.ThrowsException<Exception>(() => client.Process(new ResolveProcessChainDependenciesRequest()));
                Assert.AreEqual("no request handler registered for Velrato.ProcessChains.Interfaces.ResolveProcessChainDependenciesRequest", exception.Message);

                // The connection outlives the failed request.
                Assert.AreEqual(6.0, client.Process(new MultiplyRequest { Number1 = 2, Number2 = 3 }));
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod]
        public void AuthenticationAcceptsOnlyAKnownUserWithHisPassword()
        {
            IServer server = CreateServer(new List<string>(), TimeSpan.FromMinutes(30));
            try
            {
                server.Start();
                var serviceLocator = new ServiceRegistrationLocatorService();
                IClient client = CreateClient("Client 1", serviceLocator);
                // The server profile is loaded through Process and the client profile through
                // ProcessLocal. The client's dependencies are then resolved before its
                // authentication service is read.
                client.Process(new WpfBasedProfileLoadRequest("Profile", "Wcf.Authentication.Profile.Server.xaml"));
                client.ProcessLocal(new WpfBasedProfileLoadRequest("Profile", "Wcf.Authentication.Profile.Client.xaml"));
                client.ProcessLocal(new ResolveServicesDependenciesRequest());

                var authentication = serviceLocator.GetRegisteredService<IUsernamePasswordAuthenticationService>();
                Assert.IsTrue(authentication.Authenticate("Administrator", "secret"));
                // The same password with one letter's case changed is refused, as is a different
                // user name with the correct password.
                Assert.IsFalse(authentication.Authenticate("Administrator", "Secret"));
                Assert.IsFalse(authentication.Authenticate("Guest", "secret"));
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod]
        public void ClosedSessionIsReplacedByANewEngine()
        {
            var clientIds = new List<string>();
            IServer server = CreateServer(clientIds, TimeSpan.FromMinutes(30));
            try
            {
                server.Start();
                IClient client = CreateClient("Client 1", new ServiceRegistrationLocatorService());
                client.Process(new MultiplyRequest { Number1 = 2, Number2 = 3 });

                // Closing returns true. The following request makes the factory build a second
                // engine under the same id, giving two identical entries.
                Assert.AreEqual(true, client.Process(new CloseSessionRequest()));
                client.Process(new MultiplyRequest { Number1 = 2, Number2 = 3 });

                CollectionAssert.AreEqual(new[] { "Client 1", "Client 1" }, clientIds);
            }
            finally
            {
                server.Stop();
            }
        }

        [TestMethod]
        public void SessionIsRemovedAfterItsTimeoutUnlessSignsOfLifeKeepItAlive()
        {
            var clientIds = new List<string>();
            IServer server = CreateServer(clientIds, TimeSpan.FromSeconds(2));
            try
            {
                server.Start();
                var serviceLocator = new ServiceRegistrationLocatorService();
                // At 250 ms the sender fires about eight times within each two-second timeout.
                var signOfLifeSender = new SignOfLifeSenderService { SendSignOfLifeInterval = TimeSpan.FromMilliseconds(250) };
                serviceLocator.RegisterService(signOfLifeSender);
                IClient client = CreateClient("Client 1", serviceLocator);
                // Services are resolved and set up on the server and then locally, so both engines
                // are ready before the wait.
                client.Process(new ResolveServicesDependenciesRequest());
                client.Process(new SetupServicesRequest());
                client.ProcessLocal(new ResolveServicesDependenciesRequest());
                client.ProcessLocal(new SetupServicesRequest());

                // The signs of life are sent from this thread's dispatcher, which runs here for a
                // while longer than the session timeout.
                var frame = new DispatcherFrame();
                // Three seconds outlasts the two-second timeout. The tick stops the timer so it
                // fires once, then clears Continue to end the frame.
                var stopTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                stopTimer.Tick += (sender, e) => { stopTimer.Stop(); frame.Continue = false; };
                stopTimer.Start();
                // PushFrame blocks here while pumping this thread's dispatcher until the frame is
                // ended.
                Dispatcher.PushFrame(frame);
                client.Process(new MultiplyRequest { Number1 = 2, Number2 = 3 });
                // Still one id, so the session outlived its timeout while signs of life were sent.
                Assert.AreEqual(1, clientIds.Count);

                signOfLifeSender.DoShutdown();
                // With the sender shut down, this thread sleeps past the timeout. The next request
                // gets a new engine and a second id.
                Thread.Sleep(TimeSpan.FromSeconds(3));
                client.Process(new MultiplyRequest { Number1 = 2, Number2 = 3 });
                Assert.AreEqual(2, clientIds.Count);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
