/*
 * Request with no data, asking for dependency resolution of all registered services.
 */
using System;
namespace Velrato.Services {
    [Serializable]
    public class ResolveServicesDependenciesRequest : Velrato.Core.Interfaces.RequestIfc
    {
    }
}
