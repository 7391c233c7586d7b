/*
 * Routes requests to handlers kept in a dictionary by request type. Create builds the engine, adds
 * its handlers and registers it with the locator. Process looks up a handler from the request's
 * type upwards and runs it with that locator. The remote engine is only a reference set from
 * outside.
 */
using System;
using System.Collections.Generic;
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services;
using Velrato.Utils;

namespace Velrato.Core
{
    /// <summary>
    /// Dispatches each request to the handler registered for its type (or the nearest base type)
    /// and serves itself to its locator as the handler, local-engine and remote-engine services.
    /// </summary>
    public class RequestHandlerEngine : ServiceAbs, IRequestHandlerEngine, IAddRequestHandlerService,
        RequestHandlerEngineLocatorServiceIfc, IRequestRemoteHandlerEngineLocatorService
    {
        private readonly Dictionary<Type, IRequestHandler> m_handlers = new Dictionary<Type, IRequestHandler>();
        private readonly IServiceLocatorService m_serviceLocator;
        private IRequestHandlerEngine m_remoteEngine;

        /// <summary>
        /// The constructor is private, so an engine exists only through Create, which also
        /// registers it.
        /// </summary>
        private RequestHandlerEngine(IServiceLocatorService serviceLocator)
        {
            m_serviceLocator = serviceLocator;
        }

        /// <summary>
        /// Later handler arrays win over earlier ones for the same request type.
        /// </summary>
        public static RequestHandlerEngine Create(IServiceLocatorService serviceLocator, params IRequestHandler[][] handlers)
        {
            Check.ArgumentNotNull(serviceLocator, "serviceLocator");
            var engine = new RequestHandlerEngine(serviceLocator);
            foreach (var handlerArray in handlers)
            {
                foreach (var handler in handlerArray)
                {
                    // Handlers are added before the engine is registered, so it is complete once
                    // the locator hands it out.
                    engine.AddAddionalHandler(handler);
                }
            }

            var registration = serviceLocator as ServiceRegistrationServiceIfc;
            Check.AssertException(registration != null, "the service locator has to accept registrations");
            registration.RegisterService(engine);
            // A flattener is added only if none is registered, so one already present is kept.
            if (!serviceLocator.IsServiceAvailable<ObjectHierarchyFlattenerService>())
            {
                registration.RegisterService(new ObjectHierarchyFlattenerService());
            }
            return engine;
        }

        public object Process(IRequest request)
        {
            Check.ArgumentNotNull(request, "request");
            // Only base classes are searched, not interfaces. Example: for a request of type B
            // deriving from A, with only A registered, A's handler is used; a handler registered
            // for B would win.
            for (Type t = request.GetType(); t != null; t = t.BaseType)
            {
                IRequestHandler handler;
                lock (m_handlers)
                {
                    m_handlers.TryGetValue(t, out handler);
                }
                if (handler != null)
                {
                    // The handler runs outside the lock, so other threads can look up or add
                    // handlers meanwhile.
                    return handler.Process(request, m_serviceLocator);
                }
            }
            Check.AssertException(false, "no request handler registered for " + request.GetType());
            return null;
        }

        public void AddAddionalHandler(IRequestHandler handler)
        {
            lock (m_handlers)
            {
                // Assignment replaces any earlier handler for the same RequestType instead of
                // throwing.
                m_handlers[handler.RequestType] = handler;
            }
        }

        /// <summary>
        /// The locator the engine hands its handlers; a host registers there what it provides to them.
        /// </summary>
        public IServiceLocatorService ServiceLocator
        {
            get { return m_serviceLocator; }
        }

        public IRequestHandlerEngine GetLocalEngine()
        {
            return this;
        }

        public void SetRemoteEngine(IRequestHandlerEngine engine)
        {
            m_remoteEngine = engine;
        }

        public IRequestHandlerEngine GetRemoteEngine()
        {
            // Null until SetRemoteEngine is called.
            return m_remoteEngine;
        }
    }
}
