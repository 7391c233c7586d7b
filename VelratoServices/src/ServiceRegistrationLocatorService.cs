/*
 * Keeps an ordered list of registered service objects and answers type-based lookups against it.
 * One instance serves as locator, registration service and diagnostics locator. Registration
 * ignores objects already in the list. Lookups filter the list with an is-test in insertion order,
 * and the single-service lookup asserts that at most one entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velrato.Core;
using Velrato.Core.Interfaces;
using Velrato.Core.Internal;
using Velrato.Diagnostics.Interfaces;

namespace Velrato.Services {
    public class ServiceRegistrationLocatorService : ServiceAbs, ServiceLocatorServiceIfc, ServiceRegistrationServiceIfc, DiagnosticsServiceLocatorServiceIfc {

        public ServiceRegistrationLocatorService() {
            // Field initializers run before this body, so the list already exists. Registering
            // itself makes lookups for any interface it implements return this instance.
            RegisterService<ServiceRegistrationLocatorService>(this);
        }

        public TServiceType GetRegisteredService<TServiceType>() where TServiceType : class {
            var serviceArray = m_availableServices.Where(service => service is TServiceType).ToArray();
            // For example, if two registered services implement one interface, this assertion
            // fails for that interface while GetRegisteredServices returns both.
            // IsServiceAvailable also goes through here.
            Check.AssertException(serviceArray.Length <= 1, "no more than one service should be available of type : " + typeof(TServiceType).ToString());
            if (serviceArray.Length == 0) {
                return null;
            }
            return serviceArray[0] as TServiceType;
        }

        public TServiceType[] GetRegisteredServices<TServiceType>() where TServiceType : class {
            var services = new List<TServiceType>();
            foreach (var service in m_availableServices.Where(service => service is TServiceType).ToArray()) {
                services.Add(service as TServiceType);
            }

            return services.ToArray();
        }

        public bool IsServiceAvailable<TServiceType>() where TServiceType : class {
            return GetRegisteredService<TServiceType>() != null;
        }

        private object GetRegisteredService(System.Type t) {
            foreach (object service in m_availableServices) {
                if (t.IsAssignableFrom(service.GetType())) {
                    return service;
                }
            }

            return null;
        }

        public void RegisterService<TServiceType>(TServiceType service) where TServiceType : class {
            // Contains compares by the objects' equality, so registering one instance twice keeps
            // a single entry.
            if (!m_availableServices.Contains(service)) {
                m_availableServices.Add(service);
            }
        }

        protected object[] GetRegisteredServices() {
            return m_availableServices.ToArray();
        }

        public void RegisterService(object service) {
            if (!m_availableServices.Contains(service)) {
                m_availableServices.Add(service);
            }
        }

        private List<object> m_availableServices = new List<object>();


        public T[] GetAllRegisteredServices<T>()
        {
            var result = new List<T>();

            foreach (var service in m_availableServices)
            {
                // T is not limited to reference types here, and matches already in the result are
                // skipped.
                if (service is T && !result.Contains((T)service))
                    result.Add((T)service);
            }

            return result.ToArray();
        }
    }
}
