/*
 * Keeps in-memory object lists keyed by type and serves them as an object source. GetObjects reads
 * a list, while AddObject and DeleteObject work on the list registered for a type or, failing
 * that, for one of its base classes or interfaces. One ReaderWriterLock guards the dictionary. The
 * public methods take it, and the recursive helpers take the writer lock again on the same thread,
 * which ReaderWriterLock allows; every acquire is matched by a release in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using InterLinq.Objects;

namespace Shared
{
    public class ObjectBasedDataSource : IObjectSource
    {
        /// <summary>
        /// The constructor replaces this initial dictionary with the caller's, so the caller and
        /// this source share the same dictionary and lists.
        /// </summary>
        readonly Dictionary<Type, IList> m_data = new Dictionary<Type, IList>();
        readonly ReaderWriterLock _lock = new ReaderWriterLock();

        public ObjectBasedDataSource(Dictionary<Type, IList> data)
        {
            m_data = data;
        }

        /// <summary>
        /// Public, so a caller can hold the reader lock while enumerating a list from GetObjects,
        /// which releases its own lock on return.
        /// </summary>
        public ReaderWriterLock Lock
        {
            get { return _lock; }
        }

        #region IObjectSource Members

        /// <summary>
        /// When no list is registered under T itself, the first registered type that T derives from
        /// or implements is copied into a new List&lt;T&gt;, which is not kept, so adds and deletes
        /// still land in the registered list.
        /// </summary>
        public IEnumerable<T> GetObjects<T>()
        {
            try
            {
                // Read under the lock that adds and deletes take.
                Lock.AcquireReaderLock(Timeout.Infinite);
                // An exact match returns the stored list itself, not a copy, and that list must
                // implement IEnumerable<T>, such as a List<T>, or the cast throws.
                if (m_data.ContainsKey(typeof(T)))
                    return (IEnumerable<T>)m_data[typeof(T)];

                if (m_data.Count > 0)
                {
                    foreach (KeyValuePair<Type, IList> pair in m_data)
                    {
                        if (pair.Key.IsAssignableFrom(typeof(T)))
                        {
                            List<T> objects = new List<T>();
                            foreach (var o in m_data[pair.Key])
                            {
                                objects.Add((T)o);
                            }
                            return objects;
                        }
                    }
                }
                // Reached when neither T nor any type T derives from or implements is registered;
                // if the check returns, the caller gets null.
                Velrato.Diagnostics.Interfaces.Check.AssertException(false, "could not found data for type: " + typeof(T));
                return null;
            }
            finally
            {
                Lock.ReleaseReaderLock();
            }
        }

        public void AddObject<T>(T obj)
        {
            try
            {
                // Timeout.Infinite waits as long as it takes for the writer lock.
                Lock.AcquireWriterLock(Timeout.Infinite);

                // The static type T picks the list, not obj's runtime type: AddObject<object>(car)
                // starts its search at object, not at the car's class.
                if (!AddObj(typeof(T), obj))
                {
                    throw new Exception("Object could not be added to backend provider");
                }
            }
            finally
            {
                Lock.ReleaseWriterLock();
            }
        }

        public void AddObject(Type t, object obj)
        {
            try
            {
                Lock.AcquireWriterLock(Timeout.Infinite);

                if (!AddObj(t, obj))
                {
                    throw new Exception("Object could not be added to backend provider");
                }
            }
            finally
            {
                Lock.ReleaseWriterLock();
            }
        }

        public void DeleteObject(Type t, object obj)
        {
            try
            {
                Lock.AcquireWriterLock(Timeout.Infinite);
                // DeleteObj's result is dropped, so a type with no registered list is ignored
                // without error.
                DeleteObj(t, obj);
            }
            finally
            {
                Lock.ReleaseWriterLock();
            }
        }
        #endregion

        private bool AddObj(Type t, object o)
        {
            try
            {
                Lock.AcquireWriterLock(Timeout.Infinite);
                // Null ends the recursion, since BaseType is null for object and for interfaces.
                if (t == null)
                {
                    return false;
                }
                if (m_data.ContainsKey(t))
                {
                    m_data[t].Add(o);
                    return true;
                }
                // Base classes are tried before t's interfaces: for a derived object whose base
                // class has a list, that list gets it even when one of its interfaces is also
                // registered.
                if (AddObj(t.BaseType, o))
                {
                    return true;
                }
                Type[] interfaces;
                interfaces = t.GetInterfaces();
                for (int i = 0; i < interfaces.Length; i++)
                {
                    Type iType = interfaces[i];
                    if (m_data.ContainsKey(iType))
                    {
                        m_data[iType].Add(o);
                        return true;
                    }
                }

                // This second pass recurses into each interface; an interface has no base type, so
                // only the interfaces it extends are checked.
                interfaces = t.GetInterfaces();
                for (int i = 0; i < interfaces.Length; i++)
                {
                    Type iType = interfaces[i];
                    if (AddObj(iType, o))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                Lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Follows the same search order as AddObj but removes instead of adding.
        /// </summary>
        private bool DeleteObj(Type t, object o)
        {
            try
            {
                Lock.AcquireWriterLock(Timeout.Infinite);
                if (t == null)
                {
                    return false;
                }
                if (m_data.ContainsKey(t))
                {
                    // IList.Remove does nothing when o is absent, yet true is still returned, so a
                    // delete stops at the first registered type even if o was not in its list.
                    m_data[t].Remove(o);
                    return true;
                }
                if (DeleteObj(t.BaseType, o))
                {
                    return true;
                }
                Type[] interfaces;
                interfaces = t.GetInterfaces();
                for (int i = 0; i < interfaces.Length; i++)
                {
                    Type iType = interfaces[i];
                    if (m_data.ContainsKey(iType))
                    {
                        m_data[iType].Remove(o);
                        return true;
                    }
                }

                interfaces = t.GetInterfaces();
                for (int i = 0; i < interfaces.Length; i++)
                {
                    Type iType = interfaces[i];
                    if (DeleteObj(iType, o))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                Lock.ReleaseWriterLock();
            }
        }
    }
}
