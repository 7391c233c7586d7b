/*
 * Carries one query to the server and back. The expression is made serializable on the client, so
 * captured values travel as constants. The prepared answer then loses its transport wrapper before
 * it is returned.
 */
using System;
using System.Linq.Expressions;
using Velrato.Core.Interfaces;
using Solbeno.Core.Services.Interfaces;
using Solbeno.Serialisation;
using InterLinq.Expressions;
using InterLinq.Types;

namespace InterLinq.Velrato
{
    /// <summary>
    /// Sends a query to the server as an ExecuteLinqQueryRequest through the client and hands the
    /// answer to the client's IObjectTransmissionService, which maps and tracks the objects.
    /// </summary>
    public class VelratoBasedLinqQueryGateway
    {
        public IServiceLocatorService ServiceLocatorService { get; private set; }

        public IRequestHandlerEngine Client { get; private set; }

        public VelratoBasedLinqQueryGateway(IServiceLocatorService serviceLocatorService, IRequestHandlerEngine client)
        {
            ServiceLocatorService = serviceLocatorService;
            Client = client;
        }

        public object Execute(Expression expression, Type requestedType)
        {
            object answer = Client.Process(new ExecuteLinqQueryRequest { Expression = ExpressionConversionHelper.MakeSerializable(expression) });

            // The transmission service is looked up again on every call. Unwrapping happens after
            // preparation: a collection result comes back as its Values, a single object as its
            // Value, and anything else as prepared.
            object result = ServiceLocatorService.GetRegisteredService<IObjectTransmissionService>().PrepareTransmittedObjectForUsing(requestedType, answer);
            if (result is CollectionTransporter)
            {
                return (result as CollectionTransporter).Values;
            }
            if (result is ObjectTransportContainer)
            {
                return (result as ObjectTransportContainer).Value;
            }
            return result;
        }
    }
}
