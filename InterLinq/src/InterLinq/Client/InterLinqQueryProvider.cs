/*
 * Executes LINQ queries remotely. CreateQuery wraps each expression in an InterLinqQuery tied to
 * this provider. Execute hands the final expression and the wanted result type to the gateway,
 * which sends it to the server and returns the prepared answer.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using InterLinq.Velrato;

namespace InterLinq.Client
{
    /// <summary>
    /// Builds InterLinq queries and runs them through the gateway to the server.
    /// </summary>
    public class InterLinqQueryProvider : IQueryProvider
    {
        public VelratoBasedLinqQueryGateway Gateway { get; private set; }

        public InterLinqQueryProvider(VelratoBasedLinqQueryGateway gateway)
        {
            Gateway = gateway;
        }

        #region IQueryProvider Members

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new InterLinqQuery<TElement>(this, expression);
        }

        public IQueryable CreateQuery(Expression expression)
        {
            // The element type is read from the IQueryable<T> found among the expression type's
            // interfaces or the type itself. The type has to be added because GetInterfaces of
            // IQueryable<Product> does not contain IQueryable<Product>. First throws when there is
            // none. Example: for IOrderedQueryable<Product> this gives Product.
            Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IQueryable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(InterLinqQuery<>).MakeGenericType(elementType), this, expression);
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)Gateway.Execute(expression, typeof(TResult));
        }

        public object Execute(Expression expression)
        {
            return Gateway.Execute(expression, expression.Type);
        }

        #endregion
    }
}
