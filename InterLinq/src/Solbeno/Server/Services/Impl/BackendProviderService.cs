/*
 * Holds one backend provider that callers store with SetBackendProvider and read back with
 * GetBackendProvider, which returns null until something is stored.
 */
using Velrato.Services.Interfaces;
using InterLinq.Base;
using InterLinq.Services.Interface;

namespace Solbeno.Server.Services.Impl
{
    public class BackendProviderService : Service, IBackendProviderRegisterService
    {
        public IBackendProvider BackendProvider { get; private set; }

        public IBackendProvider GetBackendProvider()
        {
            return BackendProvider;
        }


        /// <summary>
        /// Replaces any earlier provider; a null argument is stored as given.
        /// </summary>
        public void SetBackendProvider(IBackendProvider provider)
        {
            BackendProvider = provider;
        }
    }
}
