/*
 * Subclasses List<T> and, through new methods and explicit IList<T> and ICollection<T> members,
 * reports each add, insert and removal to the change collector with its parent object and field
 * key. Each report is made before the base list changes, so a removal by item can still find the
 * item's index. Calls that reach List<T> members directly, through a List<T> reference or the
 * non-generic IList, go to the base list unreported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbeno.Services.Interfaces;

using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    /// <summary>
    /// A List&lt;T&gt; that reports each add, insert and remove to the observer before it changes
    /// its contents.
    /// </summary>
    /// <remarks>
    /// The observer and the parent belong to the side that holds the list: they are neither sent
    /// nor flattened.
    /// </remarks>
    [Serializable]
    public class ObservableList<T> : List<T>, IList<T>
    {
        /// <summary>
        /// Only the key is serialized; the observer and parent are NonSerialized, so a deserialized
        /// copy carries only the key.
        /// </summary>
        readonly string m_keyOnParent;
        [NonSerialized]
        readonly IAppliedChangesOnObjectsCollectorService m_observer;
        [NonSerialized]
        readonly object m_parent;

        public ObservableList(IAppliedChangesOnObjectsCollectorService observer, object parent, string keyOnParent)
        {
            m_observer = observer;
            m_parent = parent;
            m_keyOnParent = keyOnParent;
        }
        #region IList<T> Members

        /// <summary>
        /// The report goes out before base.Add, so the observer records the add while the item is
        /// not yet in the list.
        /// </summary>
        public void Add(T item)
        {
            m_observer.DepositeObjectAddedEntry(item, m_parent, m_keyOnParent);
            base.Add(item);
        }

        public void Insert(int index, T item)
        {
            m_observer.DepositeObjectAddedAtEntry(index, item, m_parent, m_keyOnParent);
            base.Insert(index, item);
        }

        /// <summary>
        /// Reports the untyped item first, then casts it to T when adding.
        /// </summary>
        public void Add(Object item)
        {
            m_observer.DepositeObjectAddedEntry(item, m_parent, m_keyOnParent);
            base.Add((T)item);
        }

        #endregion

        #region ICollection<T> Members

        public Boolean Remove(T item)
        {
            // Only a removal that takes place is reported.
            if (base.Contains(item))
            {
                m_observer.DepositeObjectRemovedEntry(item, m_parent, m_keyOnParent);
            }
            return base.Remove(item);
        }

        public void RemoveAt(Int32 index)
        {
            m_observer.DepositeObjectRemovedAtEntry(index, m_parent, m_keyOnParent);
            base.RemoveAt(index);
        }

        public Boolean Remove(Object o)
        {
            return Remove((T)o);
        }

        #endregion

        #region IList<T> Members

        Int32 IList<T>.IndexOf(T item)
        {
            return base.IndexOf(item);
        }

        void IList<T>.Insert(Int32 index, T item)
        {
            Insert(index, item);
        }

        void IList<T>.RemoveAt(Int32 index)
        {
            RemoveAt(index);
        }


        T IList<T>.this[Int32 index]
        {
            get { return base[index]; }
            // A replacement is reported as a RemoveAt followed by an InsertAt at the same index,
            // so setting item 2 records two collection changes.
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        #endregion

        #region ICollection<T> Members

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        void ICollection<T>.Clear()
        {
            // Removing from the end keeps each index valid and reports every item: with three
            // items this records RemoveAt 2, 1 and 0 in that order.
            while (Count > 0)
            {
                RemoveAt(Count - 1);
            }
        }

        Boolean ICollection<T>.Contains(T item)
        {
            return base.Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            base.CopyTo(array, arrayIndex);
        }

        Int32 ICollection<T>.Count
        {
            get { return Count; }
        }

        Boolean ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        Boolean ICollection<T>.Remove(T item)
        {
            return Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }
}
