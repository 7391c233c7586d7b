/*
 * Keeps per-object change-tracking data in the metadata locator under three fixed keys: the change
 * state, a list of ChangeSet field changes and a list of ChangeCollectionSet collection changes.
 * Readers return copies as arrays. The Add and Remove methods work on the list the locator returns
 * for the key, so they rely on that list being the one kept with the object. One overload instead
 * appends to a shared list on the change-tracking storage, for changes addressed only by object
 * id.
 */
using System.Collections.Generic;
using System.Linq;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Types;
using Solbeno.Services.Interfaces;
using Utils;

using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    public class ObjectTrackerMetadataService : Service, IObjectTrackerMetadataService
    {
        [ServiceRequest]
        public IMetadataLocatorService MetaDataLocatorService { get; set; }

        [ServiceRequest]
        public IChangeTrackingStorageService ChangeTrackingService { get; set; }

        public ObjectTrackerMetadataService(IMetadataLocatorService metaDataLocatorService)
        {
            MetaDataLocatorService = metaDataLocatorService;
        }

        public ObjectTrackerMetadataService()
        {
        }

        public EChangeState GetChangeState(object obj)
        {
            // Objects with no recorded state count as None, i.e. created here and not loaded.
            return MetaDataLocatorService.GetMetadata(obj, "ObjectTrackerMetadataService.ChangedState", EChangeState.None);
        }

        public void SetChangeState(object obj, EChangeState state)
        {
             MetaDataLocatorService.SetMetadata(obj, "ObjectTrackerMetadataService.ChangedState", state);
        }

        public ChangeSet[] GetChangeSet(object obj)
        {
            // ToArray copies, so changing the returned array leaves the stored list untouched; an
            // object with no entry yields an empty array.
            return (MetaDataLocatorService.GetMetadata<List<ChangeSet>>(obj, "ObjectTrackerMetadataService.ChangeSets", new List<ChangeSet>())).ToArray();
        }

        public ChangeCollectionSet[] GetChangeCollectionSet(object obj)
        {
            return (MetaDataLocatorService.GetMetadata<List<ChangeCollectionSet>>(obj, "ObjectTrackerMetadataService.ChangeCollectionSets", new List<ChangeCollectionSet>())).ToArray();
        }


        public void SetChangeSet(object obj, ChangeSet[] changeSets)
        {
             // The array is copied into a new list, so later writes to the caller's array do not
             // reach the stored data.
             MetaDataLocatorService.SetMetadata(obj, "ObjectTrackerMetadataService.ChangeSets", new List<ChangeSet>(changeSets));
        }

        public void AddChangeSet(object obj, ChangeSet changeSet)
        {
            MetaDataLocatorService.GetMetadata<List<ChangeSet>>(obj, "ObjectTrackerMetadataService.ChangeSets", new List<ChangeSet>()).Add(changeSet);
        }

        public void AddChangeSet(object obj, ChangeCollectionSet changeSet)
        {
            MetaDataLocatorService.GetMetadata<List<ChangeCollectionSet>>(obj, "ObjectTrackerMetadataService.ChangeCollectionSets", new List<ChangeCollectionSet>()).Add(changeSet);
        }

        /// <summary>
        /// Has no target object: the change lands in CurrentDepositedChangesOfNonFullyLoadedObjects
        /// on the injected storage service, not in any object's metadata.
        /// </summary>
        public void AddChangeSet(ChangeSet changeSet)
        {
            ChangeTrackingService.CurrentDepositedChangesOfNonFullyLoadedObjects.Add(changeSet);
        }

        /// <summary>
        /// Loescht alle ChangeSets eines Objekts.
        /// </summary>
        public void RemoveChangeSets(object obj)
        {
            List<ChangeSet> changeSets
                = MetaDataLocatorService.GetMetadata<List<ChangeSet>>(obj, "ObjectTrackerMetadataService.ChangeSets", new List<ChangeSet>());
            // Both lists are cleared in place rather than replaced; the change state under its own
            // key is left as it was.
            changeSets.Clear();
            MetaDataLocatorService.GetMetadata<List<ChangeCollectionSet>>(obj, "ObjectTrackerMetadataService.ChangeCollectionSets", new List<ChangeCollectionSet>()).Clear();
        }
    }
}
