using System;
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;

namespace Solbeno.Services.Impl
{
    /// <summary>
    /// The identity map of one side: identity to object (weakly held, the last mapped object wins)
    /// and object to identity.
    /// </summary>
    public class ObjectMappingLocatorRegisterService : Service, IObjectMappingLocatorService, IObjectMappingRegisterService
    {
        private readonly Dictionary<string, WeakReference> m_idToObject = new Dictionary<string, WeakReference>();
        private readonly Dictionary<object, string> m_objectToId = new Dictionary<object, string>();

        public void AddMapping(string identifier, object obj)
        {
            lock (this)
            {
                m_idToObject[identifier] = new WeakReference(obj);
                m_objectToId[obj] = identifier;
            }
        }

        /// <summary>
        /// The live table, not a copy.
        /// </summary>
        public Dictionary<string, WeakReference> GetIdToObjectMappingTable()
        {
            return m_idToObject;
        }

        /// <summary>
        /// The live table, not a copy.
        /// </summary>
        public Dictionary<object, string> GetObjectToIdMappingTable()
        {
            return m_objectToId;
        }
    }
}
