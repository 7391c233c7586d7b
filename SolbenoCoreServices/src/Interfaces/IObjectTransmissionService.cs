using System;

namespace Solbeno.Core.Services.Interfaces
{
    /// <summary>
    /// Prepares objects for the way between server and client: the server prepares what it sends,
    /// the client prepares what it received for use.
    /// </summary>
    public interface IObjectTransmissionService
    {
        /// <summary>
        /// Turns an object into the form that is sent (server side).
        /// </summary>
        object PrepareObjectForTransmission(object obj);

        /// <summary>
        /// Turns a received object back into what the caller asked for (client side).
        /// </summary>
        object PrepareTransmittedObjectForUsing(Type requestedType, object transmittedObject);
    }
}
