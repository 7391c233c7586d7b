/*
 * Carries the object whose ServiceRequest properties should receive registered services.
 */
namespace Velrato.Services {
    public class ResolveDependenciesRequest : Velrato.Core.Interfaces.RequestIfc
    {
        public object ResolveMyReferences { get; set; }

    }

}
