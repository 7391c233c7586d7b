/*
 * Walks object graphs through their instance fields by reflection. GetFlattenTree goes depth-first
 * from the root and records each reference-type object once, together with the place that holds
 * it. Flatten keeps just the objects. FieldInfoLookupTable caches each type's fields, including
 * private fields of base types, for all walks of one service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Velrato.Services;
using Velrato.Utils.Interfaces;

namespace Velrato.Utils.Interfaces
{
    public interface IObjectHierarchyFlattenerService
    {
        /// <summary>
        /// Public and non-public instance properties of the type and its base types.
        /// </summary>
        PropertyInfo[] GetAllProperties(Type type);

        /// <summary>
        /// The object and every object reachable from it through its serialized fields, each once.
        /// </summary>
        List<object> Flatten(object root);

        FieldInfoLookupTable FieldInfoLookup { get; }
    }

    public interface ObjectHierarchyFlattenerServiceIfc : IObjectHierarchyFlattenerService
    {
    }

    public interface IObjectTreeFlattenerService
    {
        /// <summary>
        /// Like Flatten, but each entry knows where it sits in the tree and can be replaced there.
        /// </summary>
        IList<IFlattenTreeObjectEntry> GetFlattenTree(object root);
    }

    public interface IFlattenTreeObjectEntry
    {
        object ObjectTreeEntry { get; }

        void ReplaceValueOnTreeBy(object value);
    }

    /// <summary>
    /// The instance fields of a type and its base types, computed once per type.
    /// </summary>
    public class FieldInfoLookupTable
    {
        private readonly Dictionary<Type, FieldInfo[]> m_fields = new Dictionary<Type, FieldInfo[]>();

        public FieldInfo[] this[Type type]
        {
            get
            {
                lock (m_fields)
                {
                    FieldInfo[] fields;
                    if (!m_fields.TryGetValue(type, out fields))
                    {
                        var all = new List<FieldInfo>();
                        // Fields are gathered level by level with DeclaredOnly, because a plain
                        // GetFields leaves out private fields of base types. Derived fields come
                        // first: for class B : A, B's own fields are followed by A's.
                        for (Type t = type; t != null; t = t.BaseType)
                        {
                            all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                        }
                        fields = all.ToArray();
                        // The cached array is handed to every caller, so it must not be changed.
                        m_fields.Add(type, fields);
                    }
                    return fields;
                }
            }
        }
    }
}

namespace Velrato.Utils
{
    public class ObjectHierarchyFlattenerService : ServiceAbs, ObjectHierarchyFlattenerServiceIfc, IObjectTreeFlattenerService
    {
        private readonly FieldInfoLookupTable m_fieldInfoLookup = new FieldInfoLookupTable();

        public FieldInfoLookupTable FieldInfoLookup
        {
            get { return m_fieldInfoLookup; }
        }

        public PropertyInfo[] GetAllProperties(Type type)
        {
            var properties = new List<PropertyInfo>();
            // Unlike the fields, properties are not cached. A property overridden in a derived
            // type appears once for each type that declares it.
            for (Type t = type; t != null; t = t.BaseType)
            {
                properties.AddRange(t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }
            return properties.ToArray();
        }

        public List<object> Flatten(object root)
        {
            var result = new List<object>();
            foreach (var entry in GetFlattenTree(root))
            {
                result.Add(entry.ObjectTreeEntry);
            }
            return result;
        }

        public IList<IFlattenTreeObjectEntry> GetFlattenTree(object root)
        {
            var result = new List<IFlattenTreeObjectEntry>();
            // Reference comparison lets objects with their own Equals count as distinct and stops
            // cycles. Two objects pointing at each other are each entered once.
            var visited = new HashSet<object>(ReferenceComparer.Instance);
            // The root has no parent, field or index, so replacing it only changes the entry.
            Visit(new FlattenTreeObjectEntry(root, null, null, -1), result, visited);
            return result;
        }

        private void Visit(FlattenTreeObjectEntry entry, List<IFlattenTreeObjectEntry> result, HashSet<object> visited)
        {
            object obj = entry.ObjectTreeEntry;
            // Strings, types, delegates, pointers, primitives and enums are leaves: they are
            // neither listed nor walked.
            if (obj == null || obj is string || obj is Type || obj is Delegate || obj is Pointer || obj.GetType().IsPrimitive || obj.GetType().IsEnum)
            {
                return;
            }
            // Boxed structs are never listed or remembered as visited, since each boxing is a new
            // reference, but their fields are still walked.
            bool isStruct = obj.GetType().IsValueType;
            if (!isStruct)
            {
                if (!visited.Add(obj))
                {
                    return;
                }
                result.Add(entry);
            }

            var array = obj as Array;
            if (array != null)
            {
                // Only one-dimensional arrays have their elements walked; a multi-dimensional
                // array is listed but its contents are not.
                if (array.Rank == 1)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Each element keeps its array and index, so ReplaceValueOnTreeBy can
                        // write back into that slot.
                        Visit(new FlattenTreeObjectEntry(array.GetValue(i), array, null, i), result, visited);
                    }
                }
                return;
            }

            foreach (FieldInfo field in FieldInfoLookup[obj.GetType()])
            {
                // Fields marked NonSerialized are skipped, so the walk reaches only what
                // serialization would carry.
                if (field.IsNotSerialized)
                {
                    continue;
                }
                // Values inside a struct cannot be replaced through a boxed copy, so they get no
                // parent.
                Visit(new FlattenTreeObjectEntry(field.GetValue(obj), isStruct ? null : obj, isStruct ? null : field, -1), result, visited);
            }
        }

        private class FlattenTreeObjectEntry : IFlattenTreeObjectEntry
        {
            private readonly object m_parent;
            private readonly FieldInfo m_field;
            private readonly int m_index;

            public FlattenTreeObjectEntry(object value, object parent, FieldInfo field, int index)
            {
                ObjectTreeEntry = value;
                m_parent = parent;
                m_field = field;
                m_index = index;
            }

            public object ObjectTreeEntry { get; private set; }

            public void ReplaceValueOnTreeBy(object value)
            {
                // A field entry is written through the field. An array slot has no field and is
                // written by index. Otherwise only the recorded entry changes.
                if (m_field != null)
                {
                    m_field.SetValue(m_parent, value);
                }
                else if (m_parent is Array)
                {
                    ((Array)m_parent).SetValue(value, m_index);
                }
                ObjectTreeEntry = value;
            }
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            /// <summary>
            /// This hides object.Equals(object, object) and implements the interface method by
            /// identity.
            /// </summary>
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                // RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, which matches the
                // identity comparison.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
