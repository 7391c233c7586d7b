namespace Velrato.Services
{
    /// <summary>
    /// Interface representing the protocol for any service class that is intended to work through
    /// the <see cref="ServiceLocatorServiceIfc"/>
    /// </summary>
    public interface ServiceImplIfc : ServiceIfc
    {
        /// <summary>
        /// Called to request the service to run its setup routine
        /// </summary>
        void DoSetup();

        /// <summary>
        /// Called to request the service to run its shutdown routine
        /// </summary>
        void DoShutdown();
    }
}
