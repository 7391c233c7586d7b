namespace Velrato.Services
{
    /// <summary>
    /// Represents the public contract for a service that monitors and tracks its
    /// internal state or statistics
    /// </summary>
    public interface MonitorableServiceIfc
    {
        /// <summary>
        /// Collects the internal state and statistics embedded
        /// in this service
        /// </summary>
        /// <returns><see cref="ServiceStatistics"/> with collected internal
        /// state or statistics</returns>
        ServiceStatistics CollectAndGetServiceStatistics();
    }
}
