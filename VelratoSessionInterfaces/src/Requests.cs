/*
 * Defines two empty serializable request messages and their handlers. Each handler resolves one
 * session service from the locator it is passed, calls that service's single method and returns
 * true as the result object.
 */
using System;
using Velrato.Core.Interfaces;
using Velrato.Session.Interfaces;

namespace Velrato.Session.Interfaces
{
    [Serializable]
    public class CloseSessionRequest : IRequest
    {
    }

    public class CloseSessionRequestHandler : RequestHandler<CloseSessionRequest>
    {
        protected override object OnProcessRequest(CloseSessionRequest request, IServiceLocatorService serviceLocator)
        {
            serviceLocator.GetRegisteredService<IUserSessionHandlerService>().RemoveSession();

            // RemoveSession returns nothing, so this true is returned whatever the removal did,
            // unless the call throws.
            return true;
        }
    }

    [Serializable]
    public class ResetSessionTimeoutRequest : IRequest
    {
    }

    public class ResetSessionTimeoutRequestHandler : RequestHandler<ResetSessionTimeoutRequest>
    {
        protected override object OnProcessRequest(ResetSessionTimeoutRequest request, IServiceLocatorService serviceLocator)
        {
            serviceLocator.GetRegisteredService<ISessionTimeoutHandlerService>().ResetTimeout();
            return true;
        }
    }
}
