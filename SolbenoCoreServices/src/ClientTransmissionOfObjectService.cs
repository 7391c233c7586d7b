/*
 * Client-side half of object transmission. It only turns received objects back into usable ones,
 * and rejects outbound preparation with NotSupportedException. Both collaborators are injected
 * through ServiceRequest-marked properties.
 */
using Velrato.Diagnostics.Interfaces;
using Velrato.ProcessChains.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Core.Services.Interfaces;
using System;

namespace Solbeno.Core.Services
{
    public class ClientTransmissionOfObjectService : Service, IObjectTransmissionService
    {
        [ServiceRequest]
        public IProcessChainExecutorService ProcessChainExecutorService { get; set; }

        [ServiceRequest]
        public IDeserializationSetTargetTypeService DeserializationSetTargetTypeService { get; set; }

        public object PrepareObjectForTransmission(object obj)
        {
            throw new NotSupportedException();
        }

        public object PrepareTransmittedObjectForUsing(Type requestedType, object transmittedObject)
        {
            Check.ArgumentNotNull(DeserializationSetTargetTypeService, "DeserializationSetTargetTypeService");

            // The target type is set before Process runs, so it is already in place when the chain
            // handles transmittedObject.
            DeserializationSetTargetTypeService.SetTargetType(requestedType);

            return ProcessChainExecutorService.Process<object>(transmittedObject);
        }
    }
}
