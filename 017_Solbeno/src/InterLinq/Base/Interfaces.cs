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
    /// The server's store that submitted changes are applied to.
    /// </summary>
    public interface IBackendProvider
    {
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
