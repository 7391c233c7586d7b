namespace Velrato.Services
{
    /// <summary>
    /// This interface represents the public contract for a service that provides
    /// diagostics information about other services
    /// </summary>
    public interface DiagnosticsServiceLocatorServiceIfc
    {
        /// <summary>
        /// Gets all objects of specified type that implement a <see cref="MonitorableServiceIfc"/>
        /// </summary>
        /// <typeparam name="T">Types whose instances to retrieve</typeparam>
        /// <returns><see cref="System.Array"/> of objects of given type {T} </returns>
        T[] GetAllRegisteredServices<T>();
    }
}
