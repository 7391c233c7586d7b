using System;
using System.Collections.Generic;

namespace InterLinq.Objects
{
    /// <summary>
    /// The objects an ObjectQueryHandler queries and changes, kept by type.
    /// </summary>
    public interface IObjectSource
    {
        IEnumerable<T> GetObjects<T>();

        void AddObject<T>(T obj);

        void AddObject(Type t, object obj);

        void DeleteObject(Type t, object obj);
    }
}
