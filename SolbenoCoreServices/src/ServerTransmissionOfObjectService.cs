/*
 * Server-side half of object transmission. It only prepares outgoing objects by passing them
 * through the injected process chain executor, and rejects converting received objects with
 * NotSupportedException.
 */
using Velrato.Diagnostics.Interfaces;
using Velrato.ProcessChains.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Core.Services.Interfaces;
using System;

namespace Solbeno.Core.Services
{
    public class ServerTransmissionOfObjectService : Service, IObjectTransmissionService
    {
        [ServiceRequest]
        public IProcessChainExecutorService ProcessChainExecutorService { get; set; }

        public object PrepareObjectForTransmission(object obj)
        {
            // The result is whatever the configured chain returns, typed as object.
            return ProcessChainExecutorService.Process<object>(obj);
        }

        public object PrepareTransmittedObjectForUsing(Type requestedType, object transmittedObject)
        {
            throw new NotSupportedException();
        }
    }
}
