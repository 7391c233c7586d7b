/*
 * Unit tests of the request handler engine built from the client handler file. They cover handlers
 * answering requests, injection of requested services, a profile that registers services and a
 * process chain, the diagnostics collector fed by a dispatcher timer, and the read-field access
 * rule. Each test builds its own locator and engine through CreateEngine, so no registration
 * carries over from one test to another.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Solbeno.Services.Interfaces.Requests;
using Utils;
using Velrato.Configuration;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.ProcessChains.Interfaces;
using Velrato.Profiles.WPF;
using Velrato.Security.Authorization;
using Velrato.Service.Interfaces;
using Velrato.Services;
using Velrato.Services.Interfaces;

namespace Tests
{
    /// <summary>A process step of the test profile: appends its suffix to a string.</summary>
    public class AppendStep : ProcessStep<string>
    {
        public string Suffix { get; set; }

        /// <summary>
        /// The profile test expects x to come out as xab, so the steps' suffixes are applied in
        /// chain order.
        /// </summary>
        protected override string OnProcess(string toProcess)
        {
            return toProcess + Suffix;
        }
    }

    /// <summary>
    /// Its ServiceRequest property is filled during dependency resolution, and the injection test
    /// expects the engine itself there.
    /// </summary>
    public class NeedsEngine : Service
    {
        [ServiceRequest]
        public IAddRequestHandlerService AddRequestHandlerService { get; set; }
    }

    public class ReportingService : Service
    {
        /// <summary>
        /// Adds one fixed entry on each collection. The collector files it under the key
        /// ReportingService.Answer: the service name, then the entry name.
        /// </summary>
        protected override ServiceStatistics OnCollectStatisticData(ServiceStatistics statisticData)
        {
            statisticData.AddEntry("Answer", 42.0);
            return statisticData;
        }
    }

    /// <summary>
    /// Requests a service type that nothing in the test registers, so resolving dependencies fails
    /// with an ArgumentNullException naming that type.
    /// </summary>
    public class NeedsMissing : Service
    {
        [ServiceRequest]
        public IDisposable Missing { get; set; }
    }

    [TestClass]
    public class CoreTests
    {
        /// <summary>
        /// Reads the client handler configuration file on each call, so every engine starts with
        /// the same handlers and only the locator it is given.
        /// </summary>
        private static RequestHandlerEngine CreateEngine(ServiceRegistrationLocatorService locator)
        {
            return RequestHandlerEngine.Create(locator, RequestHandlerLoader.Load("RequestHandlerConfiguration.Client.xml"));
        }

        [TestMethod]
        public void EngineFromHandlerFileAnswersThroughItsHandlerAndAddedHandlersToo()
        {
            var engine = CreateEngine(new ServiceRegistrationLocatorService());
            Assert.AreEqual(true, engine.Process(new ResolveServicesDependenciesRequest()));

            // With no handler for the request type the engine throws. Once AnswerHandler is added,
            // the same Process call answers 42.
            var ex = Assert.ThrowsException<Exception>(() => engine.Process(new SetupServicesRequestWithoutHandler()));
            StringAssert.Contains(ex.Message, "no request handler");
            engine.AddAddionalHandler(new AnswerHandler());
            Assert.AreEqual(42, engine.Process(new SetupServicesRequestWithoutHandler()));
        }

        [TestMethod]
        public void InjectionFillsServiceRequestsAndSetupNamesAMissingOne()
        {
            var locator = new ServiceRegistrationLocatorService();
            var engine = CreateEngine(locator);
            var needsEngine = new NeedsEngine();
            locator.RegisterService(needsEngine);
            engine.Process(new ResolveServicesDependenciesRequest());
            // Injection puts the engine itself into the property, and the service's statistics
            // then list the engine among its referenced services.
            Assert.AreSame(engine, needsEngine.AddRequestHandlerService);
            CollectionAssert.Contains(new ServiceStatistics(needsEngine, null).ReferencedServices, engine);
            engine.Process(new SetupServicesRequest());

            var other = new ServiceRegistrationLocatorService();
            var otherEngine = CreateEngine(other);
            other.RegisterService(new NeedsMissing());
            var ex = Assert.ThrowsException<ArgumentNullException>(() => otherEngine.Process(new ResolveServicesDependenciesRequest()));
            StringAssert.Contains(ex.Message, "service not found:System.IDisposable");
        }

        [TestMethod]
        public void ProfileRegistersServicesAndItsChainRunsStepsInOrderAndStatisticsReachTheCollector()
        {
            var locator = new ServiceRegistrationLocatorService();
            var engine = CreateEngine(locator);
            // The order matters: the profile registers the services and the chain, and both are
            // resolved before the chain can run.
            engine.Process(new WpfBasedProfileLoadRequest("Profile", "Core.Profile.xaml"));
            engine.Process(new ResolveServicesDependenciesRequest());
            engine.Process(new ResolveProcessChainDependenciesRequest());

            Assert.AreEqual("xab", locator.GetRegisteredService<IProcessChainExecutorService>().Process<string>("x"));

            // The collector polls on a dispatcher timer, which ticks only while the dispatcher of
            // the thread that set it up runs.
            var collector = locator.GetRegisteredService<DiagnosticsDataCollectorServiceIfc>();
            // A service registered after resolution gets its dependencies and setup only when
            // resolution and setup run again.
            locator.RegisterService(new ReportingService());
            engine.Process(new ResolveServicesDependenciesRequest());
            engine.Process(new SetupServicesRequest());
            // Dispatcher.Run pumps this thread until the timer shuts it down after 300 ms. The
            // collector polls during that run, and more than one poll is expected.
            var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            stop.Tick += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
            stop.Start();
            Dispatcher.Run();

            var answers = collector.GetCollectedDiagnosticsDataOverTime().Single(pair => pair.Key == "ReportingService.Answer").Value;
            Assert.IsTrue(answers.Count > 1);
            Assert.AreEqual(42.0, answers[0].ServiceStatisticEntry.CollectedValue);
        }

        [TestMethod]
        public void AccessRuleDeniesOnlyTheNamedFieldForTheNamedUser()
        {
            // In deny mode the rule refuses only the named action, field and user. Another user or
            // another action passes, and in allow mode the named user may read.
            var rule = new ReadDataFieldAccessRule { FieldName = "Price", UserId = "bob", AccessMode = ReadDataFieldAccessRuleMode.DenyAccess };
            var price = new System.Collections.Generic.Dictionary<string, object> { { "FieldName", "Price" } };
            Assert.IsFalse(rule.CanPerformAction("ReadField", price, "bob"));
            Assert.IsTrue(rule.CanPerformAction("ReadField", price, "alice"));
            Assert.IsTrue(rule.CanPerformAction("WriteField", price, "bob"));
            rule.AccessMode = ReadDataFieldAccessRuleMode.AllowAccess;
            Assert.IsTrue(rule.CanPerformAction("ReadField", price, "bob"));
        }

        /// <summary>
        /// A request type with no handler in the configuration file, used to raise the
        /// missing-handler error and then to be answered by the added handler.
        /// </summary>
        [Serializable]
        public class SetupServicesRequestWithoutHandler : IRequest
        {
        }

        private class AnswerHandler : RequestHandler<SetupServicesRequestWithoutHandler>
        {
            protected override object OnProcessRequest(SetupServicesRequestWithoutHandler request, IServiceLocatorService serviceLocator)
            {
                return 42;
            }
        }
    }
}
