/*
 * Keeps one in-memory store of original field values, grouped by type, then by object, then by
 * field name, and hands out the store itself rather than a copy, so whatever a caller adds or
 * changes there is what every later caller sees. Its diagnostics report how many objects the store
 * holds.
 */
using System;
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Velrato.Diagnostics.Interfaces;

using InterLinq.Base;

namespace Solbeno.Client.Services.Impl
{
    public class ChangeTrackingCacheService : Service, IChangeTrackingCacheService
    {
        /// <summary>
        /// Returns the same dictionary instance on every call; it starts empty and nothing in this
        /// class fills it.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<object, System.Collections.Generic.Dictionary<string, object>>> GetStoreOfNonSolbenoObjectsOriginalData()
        {
            return EntityStore;
        }

        #region Private member
        /// <summary>
        /// Original data of the tracked objects, grouped by type.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<object, Dictionary<string, object>>> EntityStore =
            new Dictionary<Type, Dictionary<object, Dictionary<string, object>>>();
        #endregion
        #region IDiagnosticsService implementation

        protected override ServiceStatistics OnCollectStatisticData(ServiceStatistics statisticData)
        {
            int entryCount = 0;

            // Counts tracked objects, not fields: types holding 3 and 2 objects give 5.
            foreach (Type type in EntityStore.Keys)
            {
                entryCount += EntityStore[type].Count;
            }

            statisticData.AddEntry("EntryCount", (double)entryCount);

            return statisticData;
        }
        #endregion
    }
}
