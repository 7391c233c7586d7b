/*
 * Answers a MultiplyRequest with the product of its numbers as a boxed double, e.g. 3 and 4 give
 * 12.
 */
using Velrato.Core.Interfaces;

namespace Shared.Handler
{
    public class MultiplyRequestHandler : RequestHandler<MultiplyRequest>
    {
        protected override object OnProcessRequest(MultiplyRequest request, IServiceLocatorService serviceLocator)
        {
            return request.Number1 * request.Number2;
        }
    }
}
