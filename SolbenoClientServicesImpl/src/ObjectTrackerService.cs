/*
 * Turns edits on application objects into change records. Value edits and collection adds, inserts
 * and removals each add a ChangeSet or ChangeCollectionSet to the object's metadata through
 * ObjectTrackerMetadataService. They then register the object with the change-tracking storage
 * service found through the object's own AttachedServiceLocatorService, and finally raise the
 * matching event. Edits known only by object id skip the object's metadata and go to the storage
 * for objects that are not fully loaded, updating a cached copy when one exists. After a commit,
 * DepositeObjectWasCommited drops an object's recorded lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Types;

using Velrato.Diagnostics.Interfaces;
using Solbeno.Services.Interfaces;
using Utils;

using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    /// <summary>
    /// ObjectTrackerService collects the changes applied on tracked objects
    /// and records them as change sets
    /// </summary>
    public class ObjectTrackerService :
            Service,
            IAppliedChangesOnObjectsCollectorService
    {
        [ServiceRequest]
        public IObjectTrackerMetadataService ObjectTrackerMetadataService { get; protected set; }

        /// <summary>
        /// Optional: when it is absent, edits by id are recorded without touching any cached
        /// object.
        /// </summary>
        [ServiceRequest(IsOptional = true)]
        public ICachedDataLocatorService CachedDataLocatorService { get; protected set; }

        /// <summary>
        /// Each event is raised after the change has been recorded, with empty EventArgs and this
        /// service as sender.
        /// </summary>
        public event EventHandler Add;

        public event EventHandler Insert;

        public event EventHandler Remove;

        public event EventHandler RemoveAt;

        public event EventHandler Change;

        public ObjectTrackerService(IObjectTrackerMetadataService metaDataService)
        {
            ObjectTrackerMetadataService = metaDataService;
        }

        #region IObjectTrackerManagerService Members

        public ObjectTrackerService()
        {
        }

        /// <summary>
        /// The ChangeSet carries the id and the version the object reports at the moment of the
        /// edit, so successive edits of one field add one entry each.
        /// </summary>
        public void DepositeValueChangedEntry(string valueKey, object value, object forObject)
        {
            var castedobject = forObject as ISolbenoApplicationObject;

            // le record
            ObjectTrackerMetadataService.AddChangeSet(castedobject,
                                                      new ChangeSet()
                                                      {
                                                          oid = castedobject.Id,
                                                          version = castedobject.GetVersion(),
                                                          field = valueKey,
                                                          newvalue = value
                                                      });

            Check.ArgumentNotNull(castedobject, "castedobject");
            Check.ArgumentNotNull(castedobject.AttachedServiceLocatorService, "castedobject.AttachedContext");


            // le depot
            if (
                !castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                     CurrentDepositedObjectsHaveChanges.Contains(castedobject))
            {
                // Reached only when the object is not yet in the set, so it is listed once however
                // many edits it receives.
                castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                    CurrentDepositedObjectsHaveChanges.Add(castedobject);
            }

            if (Change != null) Change(this, new EventArgs());
        }

        public void DepositeObjectAddedEntry(object addedValue, object forObject, string valueKey)
        {
            Logger.WriteDebug("AddItem");
            // An add is recorded as operation Insert with index 0, whereas
            // DepositeObjectAddedAtEntry passes InsertAt and the real index.
            DepositeObjectAdded(ECollectionChangeOperation.Insert, 0, addedValue, forObject, valueKey);
            if (Add != null) Add(this, new EventArgs());
        }

        /// <summary>
        /// Records an insert at the index as DepositeObjectAddedEntry records an add.
        /// </summary>
        public void DepositeObjectAddedAtEntry(int index, object addedValue, object forObject, string valueKey)
        {
            Logger.WriteDebug("InsertItem");
            DepositeObjectAdded(ECollectionChangeOperation.InsertAt, index, addedValue, forObject, valueKey);
            if (Insert != null) Insert(this, new EventArgs());
        }

        /// <summary>
        /// Both entry points end here; the parent and the added value must both be
        /// ISolbenoApplicationObject, or the checks below fail.
        /// </summary>
        private void DepositeObjectAdded(ECollectionChangeOperation operation, int index, object addedValue, object forObject, string valueKey)
        {
            var castedobject = forObject as ISolbenoApplicationObject;

            var castednewobject = addedValue as ISolbenoApplicationObject;

            Check.ArgumentNotNull(castedobject, "castedobject");
            Check.ArgumentNotNull(castednewobject, "castednewobject");

            // le record
            var collectionChange = new ChangeCollectionSet();
            collectionChange.oidOfCollectionObject = castedobject.Id;
            collectionChange.fieldContainingCollection = valueKey;
            collectionChange.operation = operation;
            collectionChange.indexToOperateOn = index;
            collectionChange.newvalue = castednewobject;
            ObjectTrackerMetadataService.AddChangeSet(castedobject, collectionChange);

            // record das Objekt selbst
            foreach (KeyValuePair<string, object> item in castednewobject.GetValues())
            {
                // Every current value of the added object becomes its own ChangeSet, so an object
                // with three values adds three entries besides the collection change.
                var changeSet = new ChangeSet();
                changeSet.oid = castednewobject.Id;
                changeSet.version = castednewobject.GetVersion();
                changeSet.field = item.Key;
                changeSet.newvalue = item.Value;
                ObjectTrackerMetadataService.AddChangeSet(castednewobject, changeSet);
            }
            // The added object is listed through the parent's storage service, the same locator it
            // is attached to further down.
            if (!castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                     CurrentDepositedObjectsHaveChanges.Contains(castednewobject))
            {
                castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                    CurrentDepositedObjectsHaveChanges.Add(castednewobject);
            }

            // copy context to new object, unbedingt übernehmen
            (castednewobject as SolbenoApplicationObject).AttachedServiceLocatorService =
                castedobject.AttachedServiceLocatorService;
            // The parent is listed separately as holding collection changes, apart from the set of
            // objects with changed values.
            castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                CurrentDepositedObjectsHaveCollectionChanges.Add(castedobject);
        }

        /// <summary>
        /// Finds the index by looking the item up in the list the parent holds under valueKey, so
        /// the item must still be in that list; ObservableList.Remove calls this before removing.
        /// For a list [a, b, c], removing b records RemoveAt at index 1.
        /// </summary>
        public void DepositeObjectRemovedEntry(object removedValue, object forObject, string valueKey)
        {
            Logger.WriteDebug("RemoveItem");
            DepositeObjectRemovedAtEntry(
                ((
                     (forObject as SolbenoApplicationObject).GetValue(valueKey) as IList).IndexOf(removedValue)),
                forObject, valueKey);
            // A removal by item raises RemoveAt inside the call above and then Remove, so handlers
            // see both events.
            if (Remove != null) Remove(this, new EventArgs());
        }

        public void DepositeObjectRemovedAtEntry(int index, object forObject, string valueKey)
        {
            Logger.WriteDebug("RemoveAtItem");
            var castedobject = forObject as ISolbenoApplicationObject;
            Check.ArgumentNotNull(castedobject, "castedobject");


            var collectionChange = new ChangeCollectionSet();
            collectionChange.oidOfCollectionObject = castedobject.Id;
            collectionChange.fieldContainingCollection = valueKey;
            collectionChange.operation = ECollectionChangeOperation.RemoveAt;
            collectionChange.indexToOperateOn = index;
            // No value is stored with a removal; the entry holds only the parent id, the field and
            // the index.
            ObjectTrackerMetadataService.AddChangeSet(castedobject, collectionChange);
            castedobject.AttachedServiceLocatorService.GetRegisteredService<IChangeTrackingStorageService>().
                CurrentDepositedObjectsHaveCollectionChanges.Add(castedobject);
            if (RemoveAt != null) RemoveAt(this, new EventArgs());
        }

        /// <summary>
        /// Builds the ChangeSet from the given id, type and version, since no object instance is at
        /// hand.
        /// </summary>
        public void DepositeValueChangedByObjectIdEntry(
            string valueKey, object value, string forObjectKey, Type objectType, object version)
        {
            var changeSet = new ChangeSet();
            changeSet.otype = objectType;
            changeSet.oid = forObjectKey;
            changeSet.version = version;
            changeSet.field = valueKey;
            changeSet.newvalue = value;

            if (CachedDataLocatorService != null)
            {
                if (CachedDataLocatorService.ContainsKey(forObjectKey))
                {
                    var currentStoredObject = CachedDataLocatorService.GetCachedObject(forObjectKey);
                    var currentStoredObjectTrackable = currentStoredObject as SolbenoApplicationObject;

                    // Only a cached SolbenoApplicationObject receives the new value; other cached
                    // objects and ids not in the cache leave the cache untouched, and the change
                    // set is recorded either way.
                    if (currentStoredObjectTrackable != null)
                    {
                        currentStoredObjectTrackable.SetValue(valueKey, value);
                    }
                }
            }

            ObjectTrackerMetadataService.AddChangeSet(changeSet);
        }

        #endregion

        /// <summary>
        /// After a commit the object's change sets are dropped.
        /// </summary>
        public void DepositeObjectWasCommited(object obj)
        {
            // Only the ChangeSet and ChangeCollectionSet lists are cleared; the change state and
            // the storage service's sets are not touched here.
            ObjectTrackerMetadataService.RemoveChangeSets(obj);
        }
    }
}
