/*
 * Base class for services: DoSetup uses reflection to check that every non-optional ServiceRequest
 * property holds a value, DoShutdown only logs, and CollectAndGetServiceStatistics builds a
 * statistics object for subclasses to fill. ObjectHierarchyFlattenerService is used by both
 * DoSetup and statistics collection, so it must be assigned before either is called.
 */
namespace Velrato.Services
{
    using System;
    using System.Reflection;
    using Velrato.Diagnostics.Interfaces;
    using Velrato.Utils.Interfaces;

    [Serializable]
    public class ServiceAbs : ServiceImplIfc, ServiceIfc, MonitorableServiceIfc
    {
        #region Public Methods

        public virtual void DoSetup()
        {
            Logger.WriteDebug("Setup:" + this);

            // If ObjectHierarchyFlattenerService is still null here, this call throws a
            // NullReferenceException before its own ServiceRequest check can run.
            PropertyInfo[] properties = ObjectHierarchyFlattenerService.GetAllProperties(GetType());
            foreach (PropertyInfo pi in properties)
            {
                foreach (object attribute in pi.GetCustomAttributes(true))
                {
                    if (attribute is ServiceRequest)
                    {
                        // Optional requests are skipped; a required property whose value is null
                        // is passed to Check.ArgumentNotNull with a message naming the property
                        // type.
                        if (!(attribute as ServiceRequest).IsOptional)
                        {
                            Check.ArgumentNotNull(pi.GetValue(this, null), "service not found:" + pi.PropertyType);
                        }
                    }
                }
            }
        }

        public virtual void DoShutdown()
        {
            Logger.WriteDebug("Shutdown:" + this);
        }

        public ServiceStatistics CollectAndGetServiceStatistics()
        {
            ServiceStatistics serviceStatistics = new ServiceStatistics(this, this.ObjectHierarchyFlattenerService);
            serviceStatistics.FriendlyServiceName = this.FriendlyName;
            // Subclasses override OnCollectStatisticData to add their own data; whatever that hook
            // returns is the result here.
            return OnCollectStatisticData(serviceStatistics);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The default adds nothing and returns the object it was given.
        /// </summary>
        protected virtual ServiceStatistics OnCollectStatisticData(ServiceStatistics statisticData)
        {
            return statisticData;
        }

        #endregion Protected Methods

        #region Attributes

        /// <summary>
        /// This attribute is required for automatic service setup which is done before the application is started.
        /// All member annotated with this attribute must be not null after the configuration completed
        /// otherwise the service will not start
        /// </summary>
        [ServiceRequest]
        public Velrato.Utils.Interfaces.ObjectHierarchyFlattenerServiceIfc ObjectHierarchyFlattenerService
        {
            get;
            set;
        }

        private string friendlyName;

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }
        #endregion Attributes
    }
}
