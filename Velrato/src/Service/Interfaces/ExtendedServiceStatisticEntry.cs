using Velrato.Services;

namespace Velrato.Service.Interfaces
{
    /// <summary>
    /// Extended structure holding a snapshot of the collected internal statistics
    /// of a particular <see cref="MonitorableServiceIfc"/>
    /// </summary>
    public class ExtendedServiceStatisticEntry
    {
        /// <summary>
        /// Gets or sets information about the service on which the statistics were
        /// collected
        /// </summary>
        public ServiceStatistics ServiceStatistics { get; set; }

        /// <summary>
        /// Gets or sets the collected <see cref="ServiceStatisticEntry"/>
        /// </summary>
        public ServiceStatisticEntry ServiceStatisticEntry { get; set; }
    }
}
