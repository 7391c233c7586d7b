using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace InterLinq.Client
{
    /// <summary>
    /// A query over the remote data context. A table is its own expression (a constant holding
    /// it); enumerating runs the query on the server.
    /// </summary>
    public class InterLinqQuery<T> : IOrderedQueryable<T>
    {
        public InterLinqQuery(InterLinqQueryProvider provider)
        {
            Provider = provider;
            Expression = Expression.Constant(this);
        }

        public InterLinqQuery(InterLinqQueryProvider provider, Expression expression)
        {
            Provider = provider;
            Expression = expression;
        }

        public Expression Expression { get; private set; }

        public Type ElementType
        {
            get { return typeof(T); }
        }

        public IQueryProvider Provider { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return Provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
