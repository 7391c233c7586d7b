using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace InterLinq.Expressions
{
    /// <summary>
    /// The serializable form of one node of an expression tree. Types travel as reflection
    /// objects, which BinaryFormatter writes by name, members as SerializableMember; a parameter is
    /// one instance that every use refers to, so the formatter keeps it one parameter.
    /// </summary>
    [Serializable]
    public class SerializableExpression
    {
        public ExpressionType NodeType { get; set; }

        public Type Type { get; set; }

        /// <summary>
        /// The value of a constant; a constant that stands for a table of the data context has
        /// none and is marked by IsQueryRoot instead.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Marks the table of elements of ElementType that the receiver puts in from its own
        /// query handler.
        /// </summary>
        public bool IsQueryRoot { get; set; }

        public Type ElementType { get; set; }

        /// <summary>
        /// The name of a parameter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The method, constructor, property or field the node uses, or the member a binding
        /// assigns.
        /// </summary>
        public SerializableMember Member { get; set; }

        /// <summary>
        /// The members a constructor fills (anonymous types).
        /// </summary>
        public SerializableMember[] Members { get; set; }

        public bool LiftToNull { get; set; }

        /// <summary>
        /// The operands in the order the node kind takes them; an instance call or member access
        /// has its instance first, null when static.
        /// </summary>
        public SerializableExpression[] Operands { get; set; }

        /// <summary>
        /// The assignments of a member initialisation: each holds Member and one operand.
        /// </summary>
        public SerializableExpression[] Bindings { get; set; }
    }

    /// <summary>
    /// A method, constructor, property or field by declaring type and signature; a generic
    /// method also by its type arguments (BinaryFormatter under Mono loses those of a MethodInfo).
    /// </summary>
    [Serializable]
    public class SerializableMember
    {
        public Type DeclaringType { get; set; }

        public string Name { get; set; }

        public string Signature { get; set; }

        public Type[] GenericArguments { get; set; }

        public static SerializableMember From(MemberInfo member)
        {
            if (member == null)
            {
                return null;
            }
            var method = member as MethodInfo;
            bool isGeneric = method != null && method.IsGenericMethod;
            return new SerializableMember
            {
                DeclaringType = member.DeclaringType,
                Name = member.Name,
                Signature = (isGeneric ? method.GetGenericMethodDefinition() : member).ToString(),
                GenericArguments = isGeneric ? method.GetGenericArguments() : null
            };
        }

        public MemberInfo Resolve()
        {
            MemberInfo member = DeclaringType.GetMember(Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .First(candidate => candidate.ToString() == Signature);
            return GenericArguments == null ? member : ((MethodInfo)member).MakeGenericMethod(GenericArguments);
        }
    }
}
