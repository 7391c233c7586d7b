/*
 * Periodically samples statistics from every registered monitorable service and keeps a bounded
 * history for each statistic. DoSetup starts a background-priority dispatcher timer. Each tick
 * asks the injected diagnostics locator for MonitorableServiceIfc services and files every
 * returned entry under a service-qualified key. GetCollectedDiagnosticsDataOverTime exposes that
 * history as key/list pairs, and DoShutdown detaches and stops the timer.
 */
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using Velrato.Core.Interfaces;
using Velrato.Service.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Utils.Interfaces;
using Velrato.Services;
using Velrato.Core.Internal;
using System.Linq;


namespace Velrato.Services 
{
    public class DiagnosticsDataCollectorService : ServiceAbs, DiagnosticsDataCollectorServiceIfc {

        /// <summary>
        /// Defaults are a sample every 2000 ms and at most 100 entries per key.
        /// </summary>
        public DiagnosticsDataCollectorService() {
            CollectionIntervalMilliseconds = 2000;
            CountMaxCollectedEntries = 100;
        }

        /// <summary>
        /// Filled by dependency resolution through the ServiceRequest attribute; it must be set
        /// before the first tick, because OnTimerTick dereferences it.
        /// </summary>
        [ServiceRequest]
        public DiagnosticsServiceLocatorServiceIfc DiagnosticsServiceLocatorService {
            get;
            set;
        }

        /// <summary>
        /// Read only in DoSetup, so a later change does not alter the interval of a running timer.
        /// </summary>
        public int CollectionIntervalMilliseconds {
            get;
            set;
        }

        public int CountMaxCollectedEntries {
            get;
            set;
        }

        private DispatcherTimer m_timer = new DispatcherTimer();
        public override void DoSetup() {
            base.DoSetup();

            m_timer = new DispatcherTimer(DispatcherPriority.Background);
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, CollectionIntervalMilliseconds);
            m_timer.Tick += OnTimerTick;
            m_timer.Start();
        }

        public override void DoShutdown() {
            base.DoShutdown();

            m_timer.Tick -= OnTimerTick;
            m_timer.Stop();
        }

        private void OnTimerTick(object sender, EventArgs e) {
            var availableServices = DiagnosticsServiceLocatorService.GetAllRegisteredServices<MonitorableServiceIfc>();

            foreach (var service in availableServices) {
                ServiceStatistics serviceStatistics = service.CollectAndGetServiceStatistics();

                foreach (var statistic in serviceStatistics.ServiceStatisticEntries) {
                    // For example, service "Cache" with statistic key "Hits" gives "Cache.Hits",
                    // and that key from every tick appends to one list.
                    string key = serviceStatistics.ServiceName + "." + statistic.Key;
                    if (!m_data.ContainsKey(key)) {
                        m_data.Add(key, new List<ExtendedServiceStatisticEntry>());
                    }

                    m_data[key].Add(new ExtendedServiceStatisticEntry() { ServiceStatisticEntry = statistic, ServiceStatistics = serviceStatistics });
                    // With the cap at 100, the 101st entry makes the count 101, so index 0, the
                    // oldest entry, is dropped and 100 remain. Only one entry goes per add, so a
                    // lowered cap shrinks a list gradually.
                    if (m_data[key].Count > CountMaxCollectedEntries) {
                        m_data[key].RemoveAt(0);
                    }
                }
            }
        }



        private Dictionary<string, List<ExtendedServiceStatisticEntry>> m_data = new Dictionary<string, List<ExtendedServiceStatisticEntry>>();

        /// <summary>
        /// The pairs are copied into a new array, but each list is the same instance that later
        /// ticks keep appending to.
        /// </summary>
        public KeyValuePair<string, List<ExtendedServiceStatisticEntry>>[] GetCollectedDiagnosticsDataOverTime() {
            return m_data.ToArray<KeyValuePair<string, List<ExtendedServiceStatisticEntry>>>();
        }
    }
}
