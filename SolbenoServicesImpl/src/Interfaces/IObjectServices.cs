using System;
using System.Collections.Generic;

namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// Metadata stored for objects without extending them, keyed by the objects' Id.
    /// </summary>
    public interface IMetadataLocatorService
    {
        T GetMetadata<T>(object key, string metaDataKey);

        /// <summary>
        /// Returns the stored value, or stores and returns <paramref name="defaultValue"/>.
        /// </summary>
        T GetMetadata<T>(object key, string metaDataKey, T defaultValue);

        KeyValuePair<string, object>[] GetMetadata(object key);

        Dictionary<object, Dictionary<string, object>> GetMetadataContext();

        void SetMetadata(object key, string metaDataKey, object value);

        void Add(object key, string metaDataKey, object value);
    }

    /// <summary>
    /// The identity that stands for an object on both sides.
    /// </summary>
    public interface IObjectIdentifierLocatorService
    {
        string GetIdentityForObject(object obj);
    }

    /// <summary>
    /// Records which object stands for which identity.
    /// </summary>
    public interface IObjectMappingRegisterService
    {
        void AddMapping(string identifier, object obj);
    }

    /// <summary>
    /// Reads the mappings of <see cref="IObjectMappingRegisterService"/>.
    /// </summary>
    public interface IObjectMappingLocatorService
    {
        Dictionary<string, WeakReference> GetIdToObjectMappingTable();

        Dictionary<object, string> GetObjectToIdMappingTable();
    }

    /// <summary>
    /// How an application object's data is taken for sending and given back to it on arrival.
    /// </summary>
    public interface ISerializationDataHandlingStrategyService
    {
        Dictionary<string, object> GetDataToTransferFromObject(object obj);

        void RestoreObjectFromTransferedData(object obj, Dictionary<string, object> data);
    }

    /// <summary>
    /// Turns a list value of an object into a list that reports its changes.
    /// </summary>
    public interface IObservableCollectionCreatorService
    {
        object ConvertToObservableCollection(object collection, object parentObject, string parentObjectKey);
    }

    /// <summary>
    /// Objects held on the client by their Id.
    /// </summary>
    public interface ICachedDataLocatorService
    {
        bool ContainsKey(string key);

        object GetCachedObject(string key);
    }

    /// <summary>
    /// Keeps the client's objects in step with the server.
    /// </summary>
    public interface IObjectSynchronisationService
    {
        /// <summary>
        /// The held copy of the object is out of date: the next load fetches it anew.
        /// </summary>
        void MarkObjectAsInvalid(string id);
    }
}
