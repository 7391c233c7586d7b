/*
 * Runs DoSetup on each ServiceImplIfc service taken from the diagnostics locator, one at a time in
 * registration order, and reports true.
 */
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Services.Interfaces.Requests;

namespace Velrato.Services {
    public class SetupServicesRequestHandler : RequestHandlerAbs<SetupServicesRequest> {

        protected override object OnProcessRequest(SetupServicesRequest request, ServiceLocatorServiceIfc serviceLocator) {
            var diagnosticsServiceLocatorService = serviceLocator.GetRegisteredService<DiagnosticsServiceLocatorServiceIfc>();
            var availableServices = diagnosticsServiceLocatorService.GetAllRegisteredServices<ServiceImplIfc>();

            foreach (var service in availableServices) {
                // A service whose setup throws ends the loop, so the services after it are not set
                // up.
                service.DoSetup();
            }

            return true;
        }
    }
}
