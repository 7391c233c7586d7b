using System;
using System.Collections.Generic;

namespace InterLinq.Base
{
    /// <summary>
    /// The original field values of loaded objects that are not application objects, so that
    /// their changes can be found by comparison at submit.
    /// </summary>
    public interface IChangeTrackingCacheService
    {
        /// <summary>
        /// The live store: type, then object, then field name to original value.
        /// </summary>
        Dictionary<Type, Dictionary<object, Dictionary<string, object>>> GetStoreOfNonSolbenoObjectsOriginalData();
    }
}
