/*
 * Two passes turn an expression into its serializable form. DependentNodesNominator first marks
 * the nodes that must stay expressions. ToSerializable then walks from the root and replaces the
 * topmost unmarked node of each branch with a constant holding its value. MakeExpression walks the
 * result bottom-up and rebuilds each node with the Expression factory methods. On both sides, one
 * dictionary per call maps each parameter to a single node, which keeps a lambda's parameters tied
 * to their uses in its body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace InterLinq.Expressions
{
    /// <summary>
    /// Turns an expression tree into its serializable form and back. On the way out every part
    /// that depends neither on a lambda parameter nor on a table of the data context (captured
    /// locals, their members, calls over them) is evaluated into a constant, so only values
    /// travel. On the way back the tables are taken from the receiver's query handler.
    /// </summary>
    public static class ExpressionConversionHelper
    {
        #region MakeSerializable

        public static SerializableExpression MakeSerializable(Expression expression)
        {
            if (expression == null)
            {
                return null;
            }
            // Example: for products.Where(p => p.Price > limit), the closure read of limit depends
            // on nothing and is folded into a constant. p, p.Price, the comparison, the lambda,
            // its quote, the Where call and the table constant it runs over all stay marked.
            var nominator = new DependentNodesNominator();
            nominator.Visit(expression);
            return ToSerializable(expression, nominator.DependentNodes, new Dictionary<ParameterExpression, SerializableExpression>());
        }

        /// <summary>
        /// A queryable that is its own expression is a table of the data context.
        /// </summary>
        private static bool IsQueryRoot(IQueryable query)
        {
            // A query built with Where or Select has a method call as its Expression, so only a
            // source whose expression is a constant of itself counts as a root.
            var constant = query.Expression as ConstantExpression;
            return constant != null && constant.Value == query;
        }

        private static SerializableExpression[] ToSerializable(IEnumerable<Expression> expressions, HashSet<Expression> dependentNodes, Dictionary<ParameterExpression, SerializableExpression> parameters)
        {
            return expressions.Select(e => ToSerializable(e, dependentNodes, parameters)).ToArray();
        }

        private static SerializableExpression ToSerializable(Expression e, HashSet<Expression> dependentNodes, Dictionary<ParameterExpression, SerializableExpression> parameters)
        {
            if (e == null)
            {
                return null;
            }
            // HashSet<Expression> compares by reference, so only these exact nodes count as
            // marked. Constants are already values and are never evaluated again. Once a node is
            // folded its subtree is not visited, so an independent a + b becomes one constant, not
            // two.
            if (!dependentNodes.Contains(e) && e.NodeType != ExpressionType.Constant)
            {
                e = Expression.Constant(Evaluate(e), e.Type);
            }

            var node = new SerializableExpression { NodeType = e.NodeType, Type = e.Type };

            if (e is ConstantExpression)
            {
                // Example: a captured local holding a table is folded by Evaluate into a constant
                // whose value is the table, so it travels as a query root. A captured Where query
                // instead travels as its own expression tree.
                var query = (e as ConstantExpression).Value as IQueryable;
                if (query == null)
                {
                    node.Value = (e as ConstantExpression).Value;
                }
                else if (IsQueryRoot(query))
                {
                    node.IsQueryRoot = true;
                    node.ElementType = query.ElementType;
                }
                else
                {
                    // A query held by a captured local travels as the query it stands for.
                    return MakeSerializable(query.Expression);
                }
            }
            else if (e is ParameterExpression)
            {
                var parameter = e as ParameterExpression;
                // TryGetValue overwrites node, so the node built above is dropped. Every use of
                // one parameter gets the same node, including its place in the lambda's parameter
                // list.
                if (!parameters.TryGetValue(parameter, out node))
                {
                    node = new SerializableExpression { NodeType = e.NodeType, Type = e.Type, Name = parameter.Name };
                    parameters.Add(parameter, node);
                }
            }
            else if (e is LambdaExpression)
            {
                var lambda = e as LambdaExpression;
                // Operand 0 is the body and the rest are the parameters, which is the layout the
                // Lambda case of ToExpression reads back. The lambda's Type keeps the exact
                // delegate type.
                node.Operands = ToSerializable(new[] { lambda.Body }.Concat(lambda.Parameters.Cast<Expression>()), dependentNodes, parameters);
            }
            else if (e is UnaryExpression)
            {
                node.Operands = ToSerializable(new[] { (e as UnaryExpression).Operand }, dependentNodes, parameters);
                node.Member = SerializableMember.From((e as UnaryExpression).Method);
            }
            else if (e is BinaryExpression)
            {
                var binary = e as BinaryExpression;
                node.Operands = ToSerializable(new[] { binary.Left, binary.Right }, dependentNodes, parameters);
                node.Member = SerializableMember.From(binary.Method);
                node.LiftToNull = binary.IsLiftedToNull;
            }
            else if (e is ConditionalExpression)
            {
                var conditional = e as ConditionalExpression;
                node.Operands = ToSerializable(new[] { conditional.Test, conditional.IfTrue, conditional.IfFalse }, dependentNodes, parameters);
            }
            else if (e is TypeBinaryExpression)
            {
                node.Operands = ToSerializable(new[] { (e as TypeBinaryExpression).Expression }, dependentNodes, parameters);
                // The tested type is kept in ElementType, where the TypeIs case reads it.
                node.ElementType = (e as TypeBinaryExpression).TypeOperand;
            }
            else if (e is MemberExpression)
            {
                node.Operands = ToSerializable(new[] { (e as MemberExpression).Expression }, dependentNodes, parameters);
                node.Member = SerializableMember.From((e as MemberExpression).Member);
            }
            else if (e is MethodCallExpression)
            {
                var call = e as MethodCallExpression;
                // Call.Object is null for a static method, so operand 0 is then null and
                // Expression.Call is rebuilt without an instance.
                node.Operands = ToSerializable(new[] { call.Object }.Concat(call.Arguments), dependentNodes, parameters);
                node.Member = SerializableMember.From(call.Method);
            }
            else if (e is NewExpression)
            {
                var newExpression = e as NewExpression;
                node.Operands = ToSerializable(newExpression.Arguments, dependentNodes, parameters);
                node.Member = SerializableMember.From(newExpression.Constructor);
                // Members are filled when a construction names a member for each argument, as for
                // anonymous types. The New case picks the matching Expression.New overload from
                // whether they are present.
                node.Members = newExpression.Members == null ? null : newExpression.Members.Select(SerializableMember.From).ToArray();
            }
            else if (e is NewArrayExpression)
            {
                node.Operands = ToSerializable((e as NewArrayExpression).Expressions, dependentNodes, parameters);
            }
            else if (e is InvocationExpression)
            {
                var invocation = e as InvocationExpression;
                node.Operands = ToSerializable(new[] { invocation.Expression }.Concat(invocation.Arguments), dependentNodes, parameters);
            }
            else if (e is MemberInitExpression)
            {
                var memberInit = e as MemberInitExpression;
                // The constructor call stays one with its initialisation.
                dependentNodes.Add(memberInit.NewExpression);
                node.Operands = ToSerializable(new Expression[] { memberInit.NewExpression }, dependentNodes, parameters);
                // Only MemberAssignment bindings are handled; a list binding or a nested member
                // binding fails the cast with InvalidCastException.
                node.Bindings = memberInit.Bindings.Select(binding => new SerializableExpression
                {
                    Member = SerializableMember.From(binding.Member),
                    Operands = ToSerializable(new[] { ((MemberAssignment)binding).Expression }, dependentNodes, parameters)
                }).ToArray();
            }
            else
            {
                // Only marked nodes get here, since unmarked ones became constants above. For
                // example, a ListInit that uses a lambda parameter throws.
                throw new NotSupportedException("expression can not be made serializable: " + e.NodeType);
            }
            return node;
        }

        /// <summary>
        /// The value of a part that depends on nothing of the query; a captured local is read
        /// directly, anything else is compiled and run.
        /// </summary>
        private static object Evaluate(Expression e)
        {
            var member = e as MemberExpression;
            // A field or property read on a constant, or on a static member, is what the compiler
            // emits for captured locals. It is read by reflection instead of compiling a delegate.
            if (member != null && (member.Expression == null || member.Expression is ConstantExpression))
            {
                object instance = member.Expression == null ? null : (member.Expression as ConstantExpression).Value;
                if (member.Member is FieldInfo)
                {
                    return (member.Member as FieldInfo).GetValue(instance);
                }
                if (member.Member is PropertyInfo)
                {
                    return (member.Member as PropertyInfo).GetValue(instance, null);
                }
            }
            // Any other independent part, such as a method call on a captured local, is wrapped in
            // a parameterless lambda and run. DynamicInvoke wraps any exception it throws in a
            // TargetInvocationException.
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        /// <summary>
        /// Collects the nodes that must stay expressions: parameters, lambdas, quotes, tables of
        /// the data context and every node above one of them.
        /// </summary>
        private class DependentNodesNominator : ExpressionVisitor
        {
            public readonly HashSet<Expression> DependentNodes = new HashSet<Expression>();

            private bool m_isDependent;

            public override Expression Visit(Expression node)
            {
                if (node == null)
                {
                    return null;
                }
                // m_isDependent carries whether an already visited sibling was marked. It is
                // saved, cleared for this node's children and merged back afterwards.
                bool parentIsDependent = m_isDependent;
                m_isDependent = false;
                base.Visit(node);

                var constant = node as ConstantExpression;
                // A node is marked when one of its children was marked, or when it is a parameter,
                // lambda, quote or queryable constant. Lambdas and quotes are marked even without
                // any parameter use, so they are never compiled into delegate constants.
                if (m_isDependent || node is ParameterExpression || node is LambdaExpression || node.NodeType == ExpressionType.Quote
                    || (constant != null && constant.Value is IQueryable))
                {
                    DependentNodes.Add(node);
                    m_isDependent = true;
                }
                // Example: in p.Price > 5 the left side sets the flag. The constant 5 starts with
                // a cleared flag and stays unmarked, then the merge restores true, so the
                // comparison is marked.
                m_isDependent |= parentIsDependent;
                return node;
            }
        }

        #endregion MakeSerializable

        #region MakeExpression

        /// <summary>
        /// Rebuilds the expression; each table of the data context becomes the table of the same
        /// element type that queryHandler hands out.
        /// </summary>
        public static Expression MakeExpression(SerializableExpression expression, IQueryHandler queryHandler)
        {
            return ToExpression(expression, queryHandler, new Dictionary<SerializableExpression, ParameterExpression>());
        }

        private static Expression[] ToExpressions(IEnumerable<SerializableExpression> expressions, IQueryHandler queryHandler, Dictionary<SerializableExpression, ParameterExpression> parameters)
        {
            return expressions.Select(e => ToExpression(e, queryHandler, parameters)).ToArray();
        }

        private static Expression ToExpression(SerializableExpression e, IQueryHandler queryHandler, Dictionary<SerializableExpression, ParameterExpression> parameters)
        {
            if (e == null)
            {
                return null;
            }
            // Operands are rebuilt before their parent, so a lambda's body is converted before its
            // parameter list. The parameter dictionary makes both resolve to the same
            // ParameterExpression either way.
            Expression[] operands = e.Operands == null ? new Expression[0] : ToExpressions(e.Operands, queryHandler, parameters);

            switch (e.NodeType)
            {
                case ExpressionType.Constant:
                    if (e.IsQueryRoot)
                    {
                        // GetTable is called generically by reflection with the transported
                        // element type. The table's own Expression takes the place of the
                        // constant.
                        var table = (IQueryable)typeof(IQueryHandler).GetMethod("GetTable").MakeGenericMethod(e.ElementType).Invoke(queryHandler, null);
                        return table.Expression;
                    }
                    return Expression.Constant(e.Value, e.Type);
                case ExpressionType.Parameter:
                    ParameterExpression parameter;
                    if (!parameters.TryGetValue(e, out parameter))
                    {
                        parameter = Expression.Parameter(e.Type, e.Name);
                        parameters.Add(e, parameter);
                    }
                    return parameter;
                case ExpressionType.Lambda:
                    return Expression.Lambda(e.Type, operands[0], operands.Skip(1).Cast<ParameterExpression>());
                case ExpressionType.Negate:
                case ExpressionType.NegateChecked:
                case ExpressionType.Not:
                case ExpressionType.Convert:
                case ExpressionType.ConvertChecked:
                case ExpressionType.ArrayLength:
                case ExpressionType.Quote:
                case ExpressionType.TypeAs:
                case ExpressionType.UnaryPlus:
                    // GetMethod gives null when no operator method was stored, and MakeUnary then
                    // uses the built-in operator.
                    return Expression.MakeUnary(e.NodeType, operands[0], e.Type, GetMethod(e));
                case ExpressionType.Conditional:
                    return Expression.Condition(operands[0], operands[1], operands[2]);
                case ExpressionType.TypeIs:
                    return Expression.TypeIs(operands[0], e.ElementType);
                case ExpressionType.MemberAccess:
                    return Expression.MakeMemberAccess(operands[0], e.Member.Resolve());
                case ExpressionType.Call:
                    return Expression.Call(operands[0], GetMethod(e), operands.Skip(1));
                case ExpressionType.New:
                    if (e.Member == null)
                    {
                        // No constructor means a parameterless value-type construction such as new
                        // S().
                        return Expression.New(e.Type);
                    }
                    return e.Members == null
                        ? Expression.New((ConstructorInfo)e.Member.Resolve(), operands)
                        : Expression.New((ConstructorInfo)e.Member.Resolve(), operands, e.Members.Select(member => member.Resolve()));
                case ExpressionType.NewArrayInit:
                    return Expression.NewArrayInit(e.Type.GetElementType(), operands);
                case ExpressionType.NewArrayBounds:
                    return Expression.NewArrayBounds(e.Type.GetElementType(), operands);
                case ExpressionType.Invoke:
                    return Expression.Invoke(operands[0], operands.Skip(1));
                case ExpressionType.MemberInit:
                    return Expression.MemberInit((NewExpression)operands[0],
                        e.Bindings.Select(binding => (MemberBinding)Expression.Bind(binding.Member.Resolve(), ToExpression(binding.Operands[0], queryHandler, parameters))));
                default:
                    // Every node type not listed above is taken as binary with two operands, the
                    // stored LiftToNull and the stored method.
                    return Expression.MakeBinary(e.NodeType, operands[0], operands[1], e.LiftToNull, GetMethod(e));
            }
        }

        private static MethodInfo GetMethod(SerializableExpression e)
        {
            // Returns null when no method was stored; otherwise the resolved member must be a
            // MethodInfo or the cast throws.
            return e.Member == null ? null : (MethodInfo)e.Member.Resolve();
        }

        #endregion MakeExpression
    }
}
