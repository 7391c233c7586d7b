/*
 * Takes each item of an enumerable, flattens it into the objects reachable from it, makes sure a
 * per-type original-data store exists and snapshots each object's field values through the base
 * class. It then returns whatever the base step's OnProcess gives for the same collection.
 * Application objects and non-IIdentifiable objects pass through the loop without a snapshot.
 */
using System.Collections;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using System.Collections.Generic;
using System;

namespace Solbeno.ProcessChains.ProcessSteps
{
    /// <summary>
    /// Runs the original-value cache over every object reachable from the items of a collection.
    /// </summary>
    public class CachedOriginalDataCollection : CachedOriginalDataBase<IEnumerable>
    {
        /// <summary>
        /// The change tracking cache is looked up from the same locator that is handed to the base
        /// constructor.
        /// </summary>
        public CachedOriginalDataCollection (IServiceLocatorService context) : base (context, context.GetRegisteredService<InterLinq.Base.IChangeTrackingCacheService>())
        {
        }

        public CachedOriginalDataCollection()
        {
        }

        protected override IEnumerable OnProcess(IEnumerable toProcess)
        {
            foreach (var item in toProcess)
            {
                try
                {
                    List<object> flatobjects = ObjectHierarchyFlattenerService.Flatten(item);
                    foreach (var o in flatobjects)
                    {
                        // The store must exist before AddObjectData indexes it by type.
                        PrepareForType(o.GetType());
                        AddObjectData(o);
                    }
                }
                catch (Exception ex)
                {
                    // The assertion comes before the rethrow, so the first failing item stops the
                    // whole loop, while snapshots already written for earlier objects stay in the
                    // shared store.
                    Check.AssertException(false, ex.Message);
                    throw;
                }
            }

            return base.OnProcess(toProcess);
        }
    }
}
