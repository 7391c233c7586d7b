using System.Linq;

namespace InterLinq.Client
{
    /// <summary>
    /// Hands out the tables of the remote data context; each is a new query of the provider.
    /// </summary>
    public class InterLinqQueryHandler : IQueryHandler
    {
        public InterLinqQueryProvider QueryProvider { get; private set; }

        public InterLinqQueryHandler(InterLinqQueryProvider queryProvider)
        {
            QueryProvider = queryProvider;
        }

        public IQueryable<T> GetTable<T>()
        {
            return new InterLinqQuery<T>(QueryProvider);
        }
    }
}
