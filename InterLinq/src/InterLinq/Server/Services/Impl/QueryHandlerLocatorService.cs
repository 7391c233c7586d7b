/*
 * Exposes a single query handler through a locator interface; GetQueryHandler returns whatever was
 * last assigned, or null before any assignment.
 */
using InterLinq;
using Velrato.Services.Interfaces;
using InterLinq.Services.Interface;

namespace InterLinq.Server.Services.Impl
{
    public class QueryHandlerLocatorService : Service, IQueryHandlerLocatorService
    {

        public IQueryHandler QueryHandler { get; set; }

        public IQueryHandler GetQueryHandler()
        {
            return QueryHandler;
        }
    }
}
