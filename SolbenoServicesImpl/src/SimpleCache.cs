/*
 * An in-memory store keyed by string. Every member takes the lock on the dictionary, so calls from
 * several threads run one at a time. Invalidation just removes the entry, so the next lookup
 * misses.
 */
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Services.Interfaces;

namespace Solbeno.Services.Impl
{
    /// <summary>
    /// Holds objects by their Id on the client. Marking an object invalid drops the held copy.
    /// </summary>
    public class SimpleCache : Service, ICachedDataLocatorService, IObjectSynchronisationService
    {
        private readonly Dictionary<string, object> m_cache = new Dictionary<string, object>();

        public void AddOrUpdateCachedValue(string key, object value)
        {
            lock (m_cache)
            {
                // The indexer overwrites an existing entry instead of throwing on a duplicate key.
                m_cache[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (m_cache)
            {
                return m_cache.ContainsKey(key);
            }
        }

        /// <summary>
        /// Null when nothing is held under the key.
        /// </summary>
        public object GetCachedObject(string key)
        {
            lock (m_cache)
            {
                object value;
                // A stored null and a missing key both give null; ContainsKey tells them apart.
                m_cache.TryGetValue(key, out value);
                return value;
            }
        }

        public void MarkObjectAsInvalid(string id)
        {
            lock (m_cache)
            {
                // Removing an id that is not held does nothing.
                m_cache.Remove(id);
            }
        }

        protected override ServiceStatistics OnCollectStatisticData(ServiceStatistics statisticData)
        {
            lock (m_cache)
            {
                statisticData.AddEntry("CachedObjects", m_cache.Count);
            }
            return statisticData;
        }
    }
}
