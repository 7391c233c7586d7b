/*
 * Resolves dependencies for each registered ServiceImplIfc service. After requiring the
 * diagnostics locator, it sends one ResolveDependenciesRequest per service through the local
 * request engine.
 */
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;
using Velrato.Utils.Interfaces;

namespace Velrato.Services
{	
	public class ResolveServicesDependenciesRequestHandler : RequestHandlerAbs<ResolveServicesDependenciesRequest>
	{		
		protected override object OnProcessRequest(ResolveServicesDependenciesRequest request, ServiceLocatorServiceIfc serviceLocator)
		{
			Check.AssertException(serviceLocator.IsServiceAvailable<DiagnosticsServiceLocatorServiceIfc>(), "DiagnosticsServiceLocatorServiceIfc has to be available");

			var diagnosticsServiceLocatorService = serviceLocator.GetRegisteredService<DiagnosticsServiceLocatorServiceIfc>();
			var engineLocator = serviceLocator.GetRegisteredService<RequestHandlerEngineLocatorServiceIfc>();

			var availableServices = diagnosticsServiceLocatorService.GetAllRegisteredServices<ServiceImplIfc>();
			foreach (var service in availableServices)
			{				
				// Each service becomes the target object, so their ServiceRequest properties are
				// filled one service at a time, in registration order.
				engineLocator.GetLocalEngine().Process(new ResolveDependenciesRequest() { ResolveMyReferences = service });
			}

			return true;
		}
	}
}
