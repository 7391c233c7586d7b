using System;
using System.Collections.Generic;
using Solbeno.Types;

namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// Receives every change made on tracked objects and records it as change sets.
    /// </summary>
    public interface IAppliedChangesOnObjectsCollectorService
    {
        void DepositeValueChangedEntry(string valueKey, object value, object forObject);

        void DepositeObjectAddedEntry(object addedValue, object forObject, string valueKey);

        void DepositeObjectAddedAtEntry(int index, object addedValue, object forObject, string valueKey);

        void DepositeObjectRemovedEntry(object removedValue, object forObject, string valueKey);

        void DepositeObjectRemovedAtEntry(int index, object forObject, string valueKey);

        /// <summary>
        /// Records a change of an object known only by its id, type and version, e.g. one not
        /// loaded yet; it is applied when the object arrives.
        /// </summary>
        void DepositeValueChangedByObjectIdEntry(string valueKey, object value, string forObjectKey, Type objectType, object version);

        void DepositeObjectWasCommited(object obj);
    }

    /// <summary>
    /// The client's unit of work: deposits inserts and deletions, submits all pending changes and
    /// reloads objects from the server.
    /// </summary>
    public interface IChangeHandlerService
    {
        void InsertOnSubmit(object obj);

        void InsertOnSubmit(ISolbenoApplicationObject obj);

        void DeleteOnSubmit(object obj);

        void DeleteOnSubmit(ISolbenoApplicationObject obj);

        void SubmitChanges();

        void Refresh<T>(T obj) where T : class;

        /// <summary>
        /// Whether the server holds a newer version of the object than the client.
        /// </summary>
        bool IsThereaNewVersionAvailableForThisObject(object obj);

        /// <summary>
        /// Asked on a version conflict at submit and on a refresh over unsubmitted changes.
        /// </summary>
        event _ConflictDetectionHandler ConflictDetectionHandler;
    }

    public interface IChangeHandlerDiagnosticsService
    {
        IList<ChangeSet> GetChangesByNonFullyLoadedObjectById(string oid);

        IEnumerable<BaseChangetSet> GetAllPendingChanges();
    }

    /// <summary>
    /// Where pending changes and the objects that have them wait for the next submit.
    /// </summary>
    public interface IChangeTrackingStorageService
    {
        IList<ChangeSet> CurrentDepositedChangesOfNonFullyLoadedObjects { get; }

        IList<object> CurrentDepositedObjectsHaveChanges { get; }

        IList<object> CurrentDepositedObjectsHaveCollectionChanges { get; }

        IList<object> CurrentDepositedObjectsHaveToBeAdded { get; }

        IList<object> CurrentDepositedObjectsShouldDeleted { get; }
    }

    /// <summary>
    /// Keeps the change state and the change sets of each object.
    /// </summary>
    public interface IObjectTrackerMetadataService
    {
        EChangeState GetChangeState(object obj);

        void SetChangeState(object obj, EChangeState state);

        ChangeSet[] GetChangeSet(object obj);

        ChangeCollectionSet[] GetChangeCollectionSet(object obj);

        void AddChangeSet(object obj, ChangeSet changeSet);

        void AddChangeSet(object obj, ChangeCollectionSet changeSet);

        /// <summary>
        /// Keeps a change set of an object that is not loaded.
        /// </summary>
        void AddChangeSet(ChangeSet changeSet);

        void RemoveChangeSets(object obj);
    }
}
