using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Services.Interfaces;
using Utils;

namespace Solbeno.Services.Impl {
    /// <summary>
    /// MetadataLocatorRegisterService
    /// </summary>
    /// <remarks>
    /// <para>Allows information like isExpected etc. to be stored for objects without extending them</para>
    /// <para>You can also store any kind of information for your objects, e.g. management information for your EGUI</para>
    /// <b>Sample 1:</b>
    /// <example>
    /// <code>
    ///     IRegisterService<IMetadataLocatorService> locatorService = Resolve<IRegisterService<IMetadataLocatorService>>("MetadataLocatorRegisterService.ExpectedValuesTest");
    ///     
    ///     locatorService.SetMetadata(currentValue, "isExpected", currentValue.IsExpectedValue);
    /// </code>
    /// </example>
    /// <b>Sample 2:</b>
    /// <example>
    /// <code>
    ///     IRegisterService<IMetadataLocatorService> locatorService = Resolve<IRegisterService<IMetadataLocatorService>>("MetadataLocatorRegisterService.ExpectedValuesTest");
    ///     
    ///     Assert.That(locatorService.GetMetadata<bool>(transformedCurrentValue, "isExpected"), Is.True); //This has no default "isExpected" value of any kind
    /// </code>
    /// </example>
    /// </remarks>
    [Serializable]
    public class MetadataLocatorRegisterService : Service, IMetadataLocatorService {
        public string Id { get; set; }
        private readonly Dictionary<string, Dictionary<string, object>> m_metaDataByObject = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, WeakReference> m_usedObjects = new Dictionary<string, WeakReference>();
        /// <summary>
        /// Not serialized, so it is null after deserialization; GetLock recreates it on first use
        /// instead of any member touching the field directly.
        /// </summary>
        [NonSerialized]
        private ReaderWriterLock m_lock = new ReaderWriterLock();

        /// <summary>
        /// Initializes a new instance of the <see cref="MetadataLocatorRegisterService"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public MetadataLocatorRegisterService(string id) {
            // The prefix makes Id differ from the bare id passed in, e.g. "X" becomes
            // "MetadataLocatorRegisterService.X".
            Id = "MetadataLocatorRegisterService." + id; //NUTzt kein RegisteredService, da dort immer mehrere Instanzen mimit dem gleichen Namen das werfen würde
        }

        /// <summary>
        /// Id stays null when this constructor is used.
        /// </summary>
        public MetadataLocatorRegisterService() {
            /* RemotingRequired */
        }

        #region IMetadataLocatorService Members

        /// <summary>
        /// Gets a metadata value associated with the passed object key and the metadata value key or the default value of <typeparamref name="T"/>, if no value has been stored
        /// </summary>
        /// <typeparam name="T">Type of Metadata value</typeparam>
        /// <param name="key">The object key to identify the runtime instance of an object.</param>
        /// <param name="metaDataKey">The metadata value key to identify the requested metadata value.</param>
        /// <returns>
        /// The requested metadata value having the passed key or the default value of <typeparamref name="T"/>, if no value could be found.
        /// </returns>
        public T GetMetadata<T>(object key, string metaDataKey) {
            Check.ArgumentNotNull(key, "key");
            Check.ArgumentNotNull(metaDataKey, "metaDataKey");
            // The dictionary must be fetched before the reader lock is taken, because
            // GetMetaDataDictionary takes the writer lock and a ReaderWriterLock thread holding a
            // reader lock cannot acquire the writer lock.
            var dic = GetMetaDataDictionary(key);
            GetLock().AcquireReaderLock(100);
            try {
                // The cast unboxes the stored object, so the requested type must match exactly; a
                // stored int read as long throws InvalidCastException.
                return dic.ContainsKey(metaDataKey) ? (T)dic[metaDataKey] : default(T);
            } finally {
                GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Overwrites the metadata with the passed metadata context
        /// </summary>
        /// <param name="context">The metadata, which replaces the actual metadata.</param>
        public void OverwriteMetadataWith(IMetadataLocatorService context) {
            // Each object present in context has all its values replaced; objects absent from
            // context keep theirs.
            foreach (var kvp in context.GetMetadataContext()) {
                SetMetadata(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Adds the metadata of the passed metadata locator service to this metadata locator service. Existent values will be preserved.
        /// </summary>
        /// <param name="key">The key, which all the metaDataValues stored in <paramref name="service"/> should be used for</param>
        /// <param name="service">The service containing metadata.</param>
        public void Add(IMetadataLocatorService service, object key) {
            // Keys present in both stores take the value from service; keys only in this store
            // stay.
            foreach (var kvp in service.GetMetadata(key)) {
                Add(key, kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Gets the complete metadata context which is set
        /// </summary>
        /// <returns>All metaData which could be retrieved</returns>
        public Dictionary<object, Dictionary<string, object>> GetMetadataContext() {
            // Maps Ids back to the weakly held instances, leaving out collected ones; the inner
            // dictionaries are the stored ones, not copies.
            Dictionary<object, Dictionary<string, object>> result = new Dictionary<object, Dictionary<string, object>>();
            GetLock().AcquireReaderLock(100);
            try {
                foreach (KeyValuePair<string, Dictionary<string, object>> kvp in m_metaDataByObject) {
                    object target = m_usedObjects[kvp.Key].Target;
                    if (target != null) {
                        result.Add(target, kvp.Value);
                    }
                }
            } finally {
                GetLock().ReleaseReaderLock();
            }
            return result;
        }

        /// <summary>
        /// Saves the meta data value the passed object key and the metadata value key
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="metaDataKey">The meta data value key.</param>
        /// <param name="value">The value of the metadata value.</param>
        public void SetMetadata(object key, string metaDataKey, object value) {
            Add(key, metaDataKey, value);
        }

        /// <summary>
        /// Overrides existing values for key metaDataKey to have the passed value
        /// </summary>
        /// <param name="key">The key the metadata value must be associated to.</param>
        /// <param name="metaDataKey">The metadata value key</param>
        /// <param name="value">The value of the metadata value.</param>
        public void Add(object key, string metaDataKey, object value) {
            Dictionary<string, object> dic = GetMetaDataDictionary(key);
            GetLock().AcquireWriterLock(100);
            if (!dic.ContainsKey(metaDataKey)) {
                dic.Add(metaDataKey, value);
                RememberObject(key);
            } else {
                dic[metaDataKey] = value;
            }
            GetLock().ReleaseWriterLock();
        }

        /// <summary>
        /// Gets all objects stored in the MetadataLocatorService
        /// </summary>
        /// <returns>All objects whose metadata has been stored or asked for.</returns>
        public IList<object> GetAllObjects() {
            List<object> result = new List<object>();
            GetLock().AcquireReaderLock(100);
            foreach (var kvp in m_usedObjects) {
                // Collected objects are skipped here, but their Ids stay in m_usedObjects.
                if (kvp.Value.IsAlive) {
                    result.Add(kvp.Value.Target);
                }
            }
            GetLock().ReleaseReaderLock();
            return result;
        }

        /// <summary>
        /// Sets the meta data (all existing data will be dropped) associated with the passed object key.
        /// </summary>
        /// <param name="key">The object key.</param>
        /// <param name="metaData">The new meta data.</param>
        public void SetMetadata(object key, Dictionary<string, object> metaData) {
            Dictionary<string, object> dic = GetMetaDataDictionary(key);
            GetLock().AcquireWriterLock(100);
            // Existing values are cleared first, so an empty metaData leaves the object with no
            // values.
            dic.Clear();

            foreach (KeyValuePair<string, object> kvp in metaData) {
                dic.Add(kvp.Key, kvp.Value);
                RememberObject(key);
            }
            GetLock().ReleaseWriterLock();
        }

        #endregion

        /// <summary>
        /// Register passed <paramref name="key"/> object for later use in <see cref="GetAllObjects"/>.
        /// </summary>
        /// <param name="key">The key.</param>
        private void RememberObject(object key) {
            string id = GetId(key);
            // Keys without an IIdentifiable Id are never tracked, and only the first instance
            // registered under an Id is kept, so a later object with the same Id does not replace
            // it.
            if (id != string.Empty && !m_usedObjects.ContainsKey(id)) {
                m_usedObjects.Add(id, new WeakReference(key));
            }
        }

        /// <summary>
        /// Applies statistics of current service to passed object
        /// </summary>
        /// <param name="statisticData">The statistic data to extend.</param>
        /// <returns>The extended statistic data.</returns>
        protected override ServiceStatistics OnCollectStatisticData(ServiceStatistics statisticData) {
            GetLock().AcquireReaderLock(100);
            // Counts tracked Ids, including those whose objects have been collected.
            int count = m_usedObjects.Count;
            GetLock().ReleaseReaderLock();

            statisticData.AddEntry("CountObjectsContaingMetaData", count);
            return statisticData;
        }

        /// <summary>
        /// Gets the id to access.
        /// </summary>
        /// <param name="key">The o.</param>
        /// <returns>The id to use for metadata access</returns>
        private string GetId(object key) {
            if (key is IIdentifiable) {
                return (key as IIdentifiable).Id;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the meta data dictionary.
        /// </summary>
        /// <param name="obj">The o.</param>
        /// <returns>for obj the associated meta data dictionary</returns>
        private Dictionary<string, object> GetMetaDataDictionary(object obj) {
            // Null and non-IIdentifiable keys get a new throwaway dictionary, so writes for them
            // are dropped and reads always see no values.
            if (obj == null) {
                return new Dictionary<string, object>() {  };
            }
            if (!(obj is IIdentifiable)) {
                return new Dictionary<string, object>() { };
            }
            string id = (obj as IIdentifiable).Id;
            // Writer lock because a missing Id gets an empty entry here, so even read paths create
            // entries; each lock call throws if not granted within 100 ms.
            GetLock().AcquireWriterLock(100);
            if (!m_metaDataByObject.ContainsKey(id)) {
                m_metaDataByObject.Add(id, new Dictionary<string, object>());
                RememberObject(obj);
            }
            Dictionary<string, object> result = m_metaDataByObject[id];
            GetLock().ReleaseWriterLock();
            return result;
        }

        /// <summary>
        /// Gets a metadata value associated with the passed object key and the metadata value key or the passed default value, if no value has been stored
        /// </summary>
        /// <typeparam name="T">Type of Metadata value</typeparam>
        /// <param name="key">The object key to identify the runtime instance of an object.</param>
        /// <param name="metaDataKey">The metadata value key to identify the requested metadata value.</param>
        /// <param name="defaultValue">Value to return, if no value associated to the key or the <paramref name="metaDataKey"/>.</param>
        /// <returns>
        /// The requested metadata value having the passed key or the <paramref name="defaultValue"/>, if no value could be found.
        /// </returns>
        public T GetMetadata<T>(object key, string metaDataKey, T defaultValue) {
            // A missing value is stored as defaultValue, so later calls return it and HasMetadata
            // becomes true.
            Dictionary<string, object> dic = GetMetaDataDictionary(key);
            GetLock().AcquireReaderLock(100);
            if (!dic.ContainsKey(metaDataKey)) {
                // The reader lock is released before the writer lock is requested, since the same
                // thread cannot take the writer lock while holding a reader lock.
                GetLock().ReleaseReaderLock();
                GetLock().AcquireWriterLock(100);
                if (!dic.ContainsKey(metaDataKey)) {
                    dic.Add(metaDataKey, defaultValue);
                }
                GetLock().ReleaseWriterLock();
            } else {
                GetLock().ReleaseReaderLock();
            }
            GetLock().AcquireReaderLock(100);
            object value = dic[metaDataKey];
            GetLock().ReleaseReaderLock();
            return (T)value;
        }

        /// <summary>
        /// Gets the whole metadata dictionary for the passed key.
        /// </summary>
        /// <param name="key">The key to find the associated metadata to.</param>
        /// <returns>all metadata for the passed key</returns>
        public KeyValuePair<string, object>[] GetMetadata(object key) {
            Dictionary<string, object> dic = GetMetaDataDictionary(key);
            // Returns a copy, so callers can iterate while other threads change the dictionary.
            GetLock().AcquireReaderLock(100);
            try {
                return new List<KeyValuePair<string, object>>(dic).ToArray();
            } finally {
                GetLock().ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Gets the lock.
        /// </summary>
        /// <returns>gets the <see cref="ReaderWriterLock"/> instance.</returns>
        private ReaderWriterLock GetLock() {
            if (m_lock == null) {
                m_lock = new ReaderWriterLock();
            }
            return m_lock;
        }

        /// <summary>
        /// Checks, if for the passed object there are metadata.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns><pre langword="true"/>, if min. 1 metadata value could be found, <pre langword="false"/> otherwise.</returns>
        public bool HasMetadata(object key) {
            // For an IIdentifiable key this creates an empty entry as a side effect.
            return GetMetaDataDictionary(key).Count > 0;
        }

        /// <summary>
        /// Checks, if for the passed object a metadata value for the passed key could be found.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="metaDataKey">The meta data key.</param>
        /// <returns><pre langword="true"/>, if a metadata value could be found, <pre langword="false"/> otherwise.</returns>
        public bool HasMetadata(object key, string metaDataKey) {
            Dictionary<string, object> dic = GetMetaDataDictionary(key);
            return dic.ContainsKey(metaDataKey);
        }
    }
}
