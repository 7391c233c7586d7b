using System.Linq;

namespace InterLinq.Client
{
    /// <summary>
    /// The client's data context: its tables are queries of the query handler it holds.
    /// </summary>
    public class ClientContext
    {
        public IQueryHandler QueryHandler { get; set; }

        public IQueryable<T> GetData<T>()
        {
            return QueryHandler.GetTable<T>();
        }
    }
}
