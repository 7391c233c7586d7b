/*
 * Defines the contracts through which a request reaches the code that answers it. Requests carry
 * no members and serve only as markers, while each handler names the one request type it answers
 * and processes it using a service locator. The generic base classes turn the untyped Process call
 * into a typed OnProcessRequest by casting the request to T. The Abs variant also casts the
 * locator to ServiceLocatorServiceIfc. Engines accept any request and return an untyped result,
 * and the internal locator interfaces hand out a local engine and store or return a remote one.
 */
using System;
using System.Collections.Generic;

namespace Velrato.Core.Interfaces
{
    /// <summary>
    /// Marker of every request an engine handles; requests that travel between client and server
    /// are serializable.
    /// </summary>
    public interface IRequest
    {
    }

    public interface RequestIfc : IRequest
    {
    }

    public interface IRequestHandler
    {
        /// <summary>
        /// The request type this handler answers; the engine dispatches on it.
        /// </summary>
        Type RequestType { get; }

        object Process(IRequest request, IServiceLocatorService serviceLocator);
    }

    public abstract class RequestHandler<T> : IRequestHandler where T : IRequest
    {
        public Type RequestType
        {
            get { return typeof(T); }
        }

        public object Process(IRequest request, IServiceLocatorService serviceLocator)
        {
            // The cast is not checked against RequestType first. A request of any other type
            // throws InvalidCastException, so callers must route by RequestType before calling
            // Process.
            return OnProcessRequest((T)request, serviceLocator);
        }

        protected abstract object OnProcessRequest(T request, IServiceLocatorService serviceLocator);
    }

    public abstract class RequestHandlerAbs<T> : RequestHandler<T> where T : IRequest
    {
        /// <summary>
        /// Sealed so that subclasses implement only the ServiceLocatorServiceIfc overload. If the
        /// engine passes a locator that does not implement ServiceLocatorServiceIfc, the cast
        /// throws InvalidCastException before any subclass code runs.
        /// </summary>
        protected sealed override object OnProcessRequest(T request, IServiceLocatorService serviceLocator)
        {
            return OnProcessRequest(request, (ServiceLocatorServiceIfc)serviceLocator);
        }

        protected abstract object OnProcessRequest(T request, ServiceLocatorServiceIfc serviceLocator);
    }

    public interface IRequestHandlerEngine
    {
        object Process(IRequest request);
    }

    public interface IServiceLocatorService
    {
        TServiceType GetRegisteredService<TServiceType>() where TServiceType : class;

        TServiceType[] GetRegisteredServices<TServiceType>() where TServiceType : class;

        bool IsServiceAvailable<TServiceType>() where TServiceType : class;
    }

    public interface ServiceLocatorServiceIfc : IServiceLocatorService
    {
    }

    public interface ServiceRegistrationServiceIfc
    {
        void RegisterService<TServiceType>(TServiceType service) where TServiceType : class;

        void RegisterService(object service);
    }

    public interface IAddRequestHandlerService
    {
        void AddAddionalHandler(IRequestHandler handler);
    }
}

namespace Velrato.Core.Internal
{
    using Velrato.Core.Interfaces;

    public interface RequestHandlerEngineLocatorServiceIfc
    {
        IRequestHandlerEngine GetLocalEngine();
    }

    public interface IRequestRemoteHandlerEngineLocatorService
    {
        void SetRemoteEngine(IRequestHandlerEngine engine);

        IRequestHandlerEngine GetRemoteEngine();
    }
}
