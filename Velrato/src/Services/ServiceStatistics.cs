using System;
using System.Collections.Generic;
using System.Reflection;
using Velrato.Utils.Interfaces;

namespace Velrato.Services
{
    /// <summary>
    /// Structure holding a snapshot of the collected internal statistics of a <see cref="MonitorableServiceIfc"/>
    /// </summary>
    public class ServiceStatistics
    {
        /// <summary>
        /// Gets or sets the underlying <see cref="ObjectHierarchyFlattenerServiceIfc"/> used to introspect any
        /// <see cref="ServiceStatisticEntry"/> objects embedded in complex objects. 
        /// </summary>
        private ObjectHierarchyFlattenerServiceIfc ObjectHierarchyFlattenerService { get; set; }

        /// <summary>
        /// Gets the <see cref="MonitorableServiceIfc"/> on which the statistics are collected
        /// </summary>
        public MonitorableServiceIfc UnderlyingService { get; private set; }

        /// <summary>
        /// Gets the name of the service
        /// </summary>
        public string ServiceName
        {
            // Throws if the statistics were built with a null service.
            get { return UnderlyingService.GetType().Name; }
        }

        /// <summary>
        /// Gets or sets the friendly name of the service. This can be used to override the service's class name
        /// </summary>
        public string FriendlyServiceName { get; set; }

        /// <summary>
        /// Gets an array of all service statistics collected
        /// </summary>
        public ServiceStatisticEntry[] ServiceStatisticEntries
        {
            // Returns a copy, so callers cannot add or remove entries in the snapshot through this
            // array.
            get { return m_statisticEntries.ToArray(); }
        }

        /// <summary>
        /// Gets the <see cref="DateTime"/> at which the statistics were collected
        /// </summary>
        public DateTime CollectedDate { get; private set; }

        private readonly List<ServiceStatisticEntry> m_statisticEntries = new List<ServiceStatisticEntry>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceStatistics"/> class, using
        /// the specified monitorable service and collected entries of statistics
        /// </summary>
        /// <param name="service"><see cref="MonitorableServiceIfc"/> from which the statistics will be collected</param>
        /// <param name="entries">Previously collected <see cref="ServiceStatisticEntry"/>(s) array</param>
        /// <param name="flattener"><see cref="ObjectHierarchyFlattenerServiceIfc"/> to use to introspect any complex object used as a value in a
        /// service statistic entry. This can be <c>null</c></param>
        public ServiceStatistics(MonitorableServiceIfc service, IList<ServiceStatisticEntry> entries, ObjectHierarchyFlattenerServiceIfc flattener) : this(service, flattener)
        {
            // Runs after the chained constructor has set the service, date and flattener. A null
            // entries list throws here.
            m_statisticEntries.AddRange(entries);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceStatistics"/> class, specifying the service
        /// on which statistics will be collected on
        /// </summary>
        /// <param name="service"><see cref="MonitorableServiceIfc"/> from which the statistics will be collected</param>
        /// <param name="flattener"><see cref="ObjectHierarchyFlattenerServiceIfc"/> to use to introspect any complex object used as a value in a
        /// service statistic entry</param>
        public ServiceStatistics(MonitorableServiceIfc service, ObjectHierarchyFlattenerServiceIfc flattener)
        {
            UnderlyingService = service;
            // Local time, taken once at construction. Entries added later keep this date.
            CollectedDate = DateTime.Now;
            ObjectHierarchyFlattenerService = flattener;
        }

        /// <summary>
        /// Gets the array of <see cref="ServiceImplIfc"/> objects on which this service relies on
        /// </summary>
        public ServiceImplIfc[] ReferencedServices
        {
            get
            {
                List<ServiceImplIfc> requestedServices = new List<ServiceImplIfc>();
                // Without a flattener the type's own reflection lists the properties.
                Type serviceType = UnderlyingService.GetType();
                foreach (PropertyInfo property in ObjectHierarchyFlattenerService != null ? ObjectHierarchyFlattenerService.GetAllProperties(serviceType)
                    : serviceType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Inherited attributes are included, so a ServiceRequest declared on an
                    // overridden base property still counts.
                    foreach (Attribute propertyAttribute in property.GetCustomAttributes(true))
                    {
                        if (propertyAttribute is ServiceRequest)
                        {
                            // Properties whose value is null or does not implement ServiceImplIfc
                            // are skipped, so an unset optional request contributes nothing.
                            ServiceImplIfc requestedService = property.GetValue(UnderlyingService, null) as ServiceImplIfc;
                            // The same instance injected into two properties is listed once.
                            // Contains uses the service's Equals, so equal-but-distinct instances
                            // also collapse.
                            if (requestedService != null && !requestedServices.Contains(requestedService))
                            {
                                requestedServices.Add(requestedService);
                            }
                        }
                    }
                }
                // The list is rebuilt on every read, so the result reflects current property
                // values rather than those at construction.
                return requestedServices.ToArray();
            }
        }

        /// <summary>
        /// Adds the specified service statistic entry to this collected
        /// service statistics
        /// </summary>
        /// <param name="entry"><see cref="ServiceStatisticEntry"/> entry to add</param>
        public void AddEntry(ServiceStatisticEntry entry)
        {
            m_statisticEntries.Add(entry);
        }

        /// <summary>
        /// Adds an entry for the specified key and value
        /// to this collected service statistics
        /// </summary>
        /// <param name="key"><see cref="string"/> key name for the entry</param>
        /// <param name="value">Value for the specified key</param>
        public void AddEntry(string key, object value)
        {
            // Duplicate keys are not rejected; each call appends a separate entry.
            m_statisticEntries.Add(new ServiceStatisticEntry {CollectedValue = value, Key = key});
        }
    }
}
