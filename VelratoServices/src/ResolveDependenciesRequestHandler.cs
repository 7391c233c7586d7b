/*
 * Fills the ServiceRequest-marked properties of one object with matching registered services.
 * OnProcessRequest requires the diagnostics locator and takes every ServiceImplIfc service from
 * it. It fetches the property-enumeration service on first use, then hands the request's object to
 * ResolveReferences. ResolveReferences walks the object's properties and assigns the first
 * assignable service to each marked one.
 */
using System;
using Velrato.Core.Interfaces;
using System.Reflection;
using Velrato.Diagnostics.Interfaces;
using Velrato.Utils.Interfaces;

namespace Velrato.Services
{
	public class ResolveDependenciesRequestHandler : RequestHandlerAbs<ResolveDependenciesRequest>
	{
        public ObjectHierarchyFlattenerServiceIfc ObjectHierarchyFlattenerService
        {
            get;
            set;
        }

        protected override object OnProcessRequest(ResolveDependenciesRequest request, ServiceLocatorServiceIfc serviceLocator)
		{
			Check.AssertException(serviceLocator.IsServiceAvailable<DiagnosticsServiceLocatorServiceIfc>(), "DiagnosticsServiceLocatorServiceIfc has to be available");

			var diagnosticsServiceLocatorService = serviceLocator.GetRegisteredService<DiagnosticsServiceLocatorServiceIfc>();
			var availableServices = diagnosticsServiceLocatorService.GetAllRegisteredServices<ServiceImplIfc>();

            // Looked up only when not already set, then kept on the handler for later requests.
            if (ObjectHierarchyFlattenerService == null)
            {
                ObjectHierarchyFlattenerService = serviceLocator.GetRegisteredService<ObjectHierarchyFlattenerServiceIfc>();
            }


            ResolveReferences(request.ResolveMyReferences, availableServices);
			return true;
		}

        private void ResolveReferences(object obj, ServiceIfc[] services)
        {
            // Null and value-type objects get no injection, so resolution stops here.
            if (obj == null || obj is ValueType) {
                return;
            }

            var properties = ObjectHierarchyFlattenerService.GetAllProperties(obj.GetType());
            foreach (var propertyInfo in properties)
            {
                // Passing true includes attributes inherited from base declarations.
                var customAttributes = propertyInfo.GetCustomAttributes(true);
                foreach (var customAttribute in customAttributes)
                {
                    if (customAttribute is ServiceRequest)
                    {
                        object registeredService = GetRegisteredService(propertyInfo.PropertyType, services);
                        // A missing optional service leaves the property set to null. A missing
                        // required one is passed to Check.ArgumentNotNull, with the requested type
                        // and the requesting type in the message.
                        if (registeredService == null && !(customAttribute as ServiceRequest).IsOptional)
                        {
                            Check.ArgumentNotNull(registeredService, "service not found:" + propertyInfo.PropertyType.ToString() + ", has been requested by " + obj.GetType().ToString());
                        }

                        propertyInfo.SetValue(obj, registeredService, null);
                    }
                }
            }
        }

		/// <summary>
		/// Returns the first service in array order whose runtime type is assignable to t, or null.
		/// If several match, the later ones are never chosen.
		/// </summary>
		private object GetRegisteredService(System.Type t, ServiceIfc[] services)
		{
			foreach (var service in services)
			{
				if (t.IsAssignableFrom(service.GetType()))
				{
					return service;
				}
			}

			return null;
		}
	}
}
