using System.Linq;
using InterLinq.Base;

namespace InterLinq.Objects
{
    /// <summary>
    /// Queries the objects of an IObjectSource in memory; it is also the store that submitted
    /// changes are applied to.
    /// </summary>
    public class ObjectQueryHandler : IQueryHandler, IBackendProvider
    {
        public IObjectSource ObjectSource { get; private set; }

        public ObjectQueryHandler(IObjectSource objectSource)
        {
            ObjectSource = objectSource;
        }

        #region IQueryHandler Members

        public IQueryable<T> GetTable<T>()
        {
            return ObjectSource.GetObjects<T>().AsQueryable();
        }

        #endregion

        #region IBackendProvider Members

        public void AddObject(System.Type t, object obj)
        {
            ObjectSource.AddObject(t, obj);
        }

        public void DeleteObject(System.Type t, object obj)
        {
            ObjectSource.DeleteObject(t, obj);
        }

        #endregion
    }
}
