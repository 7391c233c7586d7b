using System.Linq;

namespace InterLinq
{
    /// <summary>
    /// Hands out the queryable tables of one data context, local or remote.
    /// </summary>
    public interface IQueryHandler
    {
        IQueryable<T> GetTable<T>();
    }
}

namespace InterLinq.Base
{
    /// <summary>
    /// The server's store that submitted changes are applied to. The submit handler finds the
    /// stored objects by their Id itself and changes their values in place; the store only takes
    /// and gives up whole objects. The handler locks the provider while it applies a submit.
    /// </summary>
    public interface IBackendProvider
    {
        /// <summary>
        /// Stores a new object with the objects of type <paramref name="t"/> (its runtime type or
        /// a type it derives from or implements), so that later queries find it.
        /// </summary>
        void AddObject(System.Type t, object obj);

        /// <summary>
        /// Removes the stored instance <paramref name="obj"/> from the objects of type
        /// <paramref name="t"/>, so that later queries no longer find it.
        /// </summary>
        void DeleteObject(System.Type t, object obj);
    }
}

namespace InterLinq.Services.Interface
{
    using InterLinq.Base;

    public interface IQueryHandlerLocatorService
    {
        IQueryHandler GetQueryHandler();
    }

    public interface IBackendProviderRegisterService
    {
        IBackendProvider GetBackendProvider();

        void SetBackendProvider(IBackendProvider provider);
    }
}
