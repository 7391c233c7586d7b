using System.Collections.Generic;

namespace Velrato.Service.Interfaces
{
    /// <summary>
    /// Represents the public contract for a service that collects and reports
    /// diagnostics data
    /// </summary>
    public interface DiagnosticsDataCollectorServiceIfc
    {
        /// <summary>
        /// Gets an <see cref="System.Array"/> of <see cref="KeyValuePair{TKey,TValue}"/>
        /// with the collected internal statistics data
        /// </summary>
        /// <returns>An <see cref="System.Array"/> of <see cref="KeyValuePair{TKey,TValue}"/>
        /// with the collected internal statistics data</returns>
        KeyValuePair<string, List<ExtendedServiceStatisticEntry>>[] GetCollectedDiagnosticsDataOverTime();
    }
}
