/*
 * Keeps the original field values of objects that implement IIdentifiable but are not application
 * objects, in the change tracking cache's store, so later changes can be compared against them.
 * The store is keyed by type, then by the object itself, then by field name. PrepareForType must
 * run for a type before AddObjectData records objects of that type, because AddObjectData indexes
 * the type's container without creating it. Both methods hold a lock on the store while they read
 * or change it.
 */
#region USINGS

using System.Collections.Generic;
using System.Reflection;
using InterLinq.Base;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Velrato.Core.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Velrato.Diagnostics.Interfaces;
using Utils;
using System;


#endregion USINGS

namespace Solbeno.ProcessChains.ProcessSteps
{
    /// <summary>
    /// here we fetch an generic list of items to handle
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CachedOriginalDataBase<T> : ProcessStep<T>
    {
        #region Implementation of IService

        #region ChangeTrackingCacheService
        private IChangeTrackingCacheService m_ChangeTrackingCacheService;

        [ServiceRequest]
        public IChangeTrackingCacheService ChangeTrackingCacheService
        {
            get { return m_ChangeTrackingCacheService; }
            set { m_ChangeTrackingCacheService = value; }
        }
        #endregion ChangeTrackingCacheService

        #region ServiceLocatorService
        private IServiceLocatorService m_ServiceLocatorService;

        [ServiceRequest]
        public IServiceLocatorService ServiceLocatorService
        {
            get { return m_ServiceLocatorService; }
            set { m_ServiceLocatorService = value; }
        }
        #endregion ServiceLocatorService

        #region ObjectHierarchyFlattenerService
        private IObjectHierarchyFlattenerService m_ObjectHierarchyFlattenerService;

        [ServiceRequest]
        public IObjectHierarchyFlattenerService ObjectHierarchyFlattenerService
        {
            get { return m_ObjectHierarchyFlattenerService; }
            set { m_ObjectHierarchyFlattenerService = value; }
        }
        #endregion ObjectHierarchyFlattenerService

        #endregion Implementation of IService

        /// <summary>
        /// Takes the cache directly, but resolves the flattener from the locator; its
        /// FieldInfoLookup supplies the fields to snapshot.
        /// </summary>
        public CachedOriginalDataBase(IServiceLocatorService context, IChangeTrackingCacheService cache)
        {
            ServiceLocatorService = context;
            ChangeTrackingCacheService = cache;

            ObjectHierarchyFlattenerService = context.GetRegisteredService<IObjectHierarchyFlattenerService>();
        }

        /// <summary>
        /// Leaves all services null, so they must be set through the properties before either
        /// method runs.
        /// </summary>
        public CachedOriginalDataBase()
        {
        }

        protected void PrepareForType(System.Type objecttype)
        {
            //creates containers for objects based on their type info
            var store = ChangeTrackingCacheService.GetStoreOfNonSolbenoObjectsOriginalData();

            lock (store)
            {
                // A type that is not IIdentifiable gets no container, matching AddObjectData,
                // which ignores such objects. An existing container is kept, so snapshots already
                // taken survive.
                if (typeof(IIdentifiable).IsAssignableFrom(objecttype) && !store.ContainsKey(objecttype))
                {
                    store[objecttype] = new Dictionary<object, Dictionary<string, object>>();
                }
            }
        }

        /// <summary>
        /// Snapshots original field values of non-Solbeno IIdentifiable objects so later changes
        /// can be detected by comparison.
        /// </summary>
        protected void AddObjectData(object o)
        {
            //handles objects for one single object being transferred based on its values
            if (o is ISolbenoApplicationObject)
            {
                return;
            }

            if (!(typeof(IIdentifiable).IsAssignableFrom(o.GetType())))
            {
                return;
            }

            var store = ChangeTrackingCacheService.GetStoreOfNonSolbenoObjectsOriginalData();

            System.Type objType = o.GetType();
            
            if (!(objType.IsPrimitive || objType == typeof(string)))
            {
                lock (store)
                {
                    // Keyed by the object itself, so recording the same object again replaces its
                    // earlier snapshot with the current values.
                    store[objType][o] = new Dictionary<string, object>();
                    // The fields come from the flattener's per-type lookup for the exact runtime
                    // type, and each value is stored under its field name.
                    foreach (var field in ObjectHierarchyFlattenerService.FieldInfoLookup[objType])
                    {
                        object value = field.GetValue(o);
                        try
                        {
                            store[objType][o][field.Name] = value;
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }
        }
    }
}
