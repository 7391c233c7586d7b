using System;
using System.Collections.Generic;
using Velrato.Core.Interfaces;

namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// Base class of the application objects: values are kept by key, the Id is a string and the
    /// version an int raised by the server. The attached locator, the data handling strategy and
    /// the observers belong to the side that holds the object and are neither sent nor flattened.
    /// </summary>
    [Serializable]
    public class SolbenoApplicationObject : ISolbenoApplicationObject
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private object m_version = 0;

        [NonSerialized]
        private IServiceLocatorService m_attachedServiceLocatorService;

        [NonSerialized]
        private IDataHandlingStrategy m_usedDataHandlingStrategy;

        [NonSerialized]
        private List<IAppliedChangesOnObjectsCollectorService> m_setValueObservers;

        /// <summary>
        /// A new object gets a new GUID as its Id.
        /// </summary>
        public SolbenoApplicationObject()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public IServiceLocatorService AttachedServiceLocatorService
        {
            get { return m_attachedServiceLocatorService; }
            set { m_attachedServiceLocatorService = value; }
        }

        /// <summary>
        /// The standard strategy unless another one was set.
        /// </summary>
        public IDataHandlingStrategy UsedDataHandlingStrategy
        {
            get
            {
                if (m_usedDataHandlingStrategy == null)
                {
                    m_usedDataHandlingStrategy = new StandardDataHandlingStrategy(this);
                }
                return m_usedDataHandlingStrategy;
            }
            set { m_usedDataHandlingStrategy = value; }
        }

        public object GetValue(string key)
        {
            return UsedDataHandlingStrategy.GetValue(key);
        }

        /// <summary>
        /// A key never set gives the default of <typeparamref name="T"/>.
        /// </summary>
        public T GetValue<T>(string key)
        {
            object value = GetValue(key);
            return value == null ? default(T) : (T)value;
        }

        public void SetValue(string key, object value)
        {
            UsedDataHandlingStrategy.SetValue(key, value);
            if (m_setValueObservers != null)
            {
                foreach (var observer in m_setValueObservers.ToArray())
                {
                    observer.DepositeValueChangedEntry(key, value, this);
                }
            }
        }

        public KeyValuePair<string, object>[] GetValues()
        {
            lock (m_values)
            {
                return new List<KeyValuePair<string, object>>(m_values).ToArray();
            }
        }

        public void SignalIsCommited()
        {
            if (m_setValueObservers != null)
            {
                foreach (var observer in m_setValueObservers.ToArray())
                {
                    observer.DepositeObjectWasCommited(this);
                }
            }
        }

        /// <summary>
        /// An observer registered twice is told once.
        /// </summary>
        public void RegisterSetValueObserver(IAppliedChangesOnObjectsCollectorService callback)
        {
            if (m_setValueObservers == null)
            {
                m_setValueObservers = new List<IAppliedChangesOnObjectsCollectorService>();
            }
            if (!m_setValueObservers.Contains(callback))
            {
                m_setValueObservers.Add(callback);
            }
        }

        public void DeRegisterSetValueObserver(IAppliedChangesOnObjectsCollectorService callback)
        {
            if (m_setValueObservers != null)
            {
                m_setValueObservers.Remove(callback);
            }
        }

        #region IVersionedObject Members

        public object GetVersion()
        {
            return m_version;
        }

        public bool CurrentVersionMatchs(object previousVersion)
        {
            return Equals(m_version, previousVersion);
        }

        public object IncreaseVersion()
        {
            m_version = Convert.ToInt32(m_version) + 1;
            return m_version;
        }

        public void SetVersion(object o)
        {
            m_version = o;
        }

        #endregion

        #region Storage for the data handling strategies

        internal object GetStoredValue(string key)
        {
            lock (m_values)
            {
                object value;
                m_values.TryGetValue(key, out value);
                return value;
            }
        }

        internal void SetStoredValue(string key, object value)
        {
            lock (m_values)
            {
                m_values[key] = value;
            }
        }

        #endregion
    }
}
