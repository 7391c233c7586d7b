using System.Collections.Generic;
using Utils;
using Velrato.Core.Interfaces;

namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// An application object whose values are kept by key. On the client its changes are reported
    /// to the registered observers; its version tells the server whether a change is stale.
    /// </summary>
    public interface ISolbenoApplicationObject : IIdentifiable, IVersionedObject
    {
        /// <summary>
        /// The service locator of the side that holds the object; not sent with it.
        /// </summary>
        IServiceLocatorService AttachedServiceLocatorService { get; }

        /// <summary>
        /// The strategy through which values are read and stored.
        /// </summary>
        IDataHandlingStrategy UsedDataHandlingStrategy { get; }

        object GetValue(string key);

        T GetValue<T>(string key);

        /// <summary>
        /// Stores the value under the key and reports the change to every registered observer.
        /// </summary>
        void SetValue(string key, object value);

        /// <summary>
        /// All stored values by key.
        /// </summary>
        KeyValuePair<string, object>[] GetValues();

        /// <summary>
        /// Tells the observers that the object's changes were committed on the server.
        /// </summary>
        void SignalIsCommited();

        void RegisterSetValueObserver(IAppliedChangesOnObjectsCollectorService callback);

        void DeRegisterSetValueObserver(IAppliedChangesOnObjectsCollectorService callback);
    }

    /// <summary>
    /// An object carrying a version, checked and raised on the server with every submitted change.
    /// </summary>
    public interface IVersionedObject
    {
        object GetVersion();

        /// <summary>
        /// Whether the object still has the version a change was made on.
        /// </summary>
        bool CurrentVersionMatchs(object previousVersion);

        /// <summary>
        /// Raises the version and returns the new one.
        /// </summary>
        object IncreaseVersion();

        void SetVersion(object o);
    }

    /// <summary>
    /// How the values of an application object are read and stored.
    /// </summary>
    public interface IDataHandlingStrategy
    {
        object GetValue(string key);

        /// <summary>
        /// Stores the value without reporting it to the observers.
        /// </summary>
        void SetValue(string key, object value);
    }

    /// <summary>
    /// The tracking state of an object.
    /// </summary>
    public enum EChangeState
    {
        /// <summary>
        /// Nothing recorded: the object was created on this side and not loaded.
        /// </summary>
        None,

        /// <summary>
        /// Loaded from the server, its pending changes applied and its changes tracked.
        /// </summary>
        dataFullyLoaded
    }

    /// <summary>
    /// What the client was doing when it met a newer version on the server.
    /// </summary>
    public enum EAction
    {
        Update,
        Refresh
    }

    /// <summary>
    /// Decides a version conflict: gets the client's and the server's object and returns the one
    /// that takes effect on the client.
    /// </summary>
    public delegate void _ConflictDetectionHandler(EAction oncurredByDoingAction, object clientVersion, object serverVersion, out object resolvedObject);
}
