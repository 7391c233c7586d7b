using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Velrato.Services.Interfaces;
using Velrato.Services;
using Velrato.Utils.Interfaces;
using Velrato.Diagnostics.Interfaces;

using Solbeno.Services.Interfaces;
using Solbeno.Core.Services.Interfaces;

using Solbeno.Types;
using Solbeno.Services.Impl;

using Utils;
using System.Reflection;
using InterLinq.Services.Interface;
using InterLinq.Base;
using Velrato.Core.Internal;
using Velrato.Core.Interfaces;

namespace Solbeno.Client.Services.Impl
{
    /// <summary>
    /// Collects pending inserts, deletions, field changes and collection changes, sends them in one
    /// request to the remote engine and applies the returned versions to tracked objects. The
    /// pending lists are only cleared after a successful submit.
    /// </summary>
    public class ChangeHandlerService :
        Service, IChangeHandlerService, IChangeHandlerDiagnosticsService, IChangeTrackingStorageService
    {
        #region Resolves
        [ServiceRequest]
        public IQueryHandlerLocatorService QueryHandlerLocatorService { get; set; }

        [ServiceRequest]
        public IObjectTrackerMetadataService ObjectTrackerMetadataService { get; set; }

        [ServiceRequest]
        public IChangeTrackingCacheService ChangeTrackingCacheService { get; set; }

        [ServiceRequest]
        public IObjectMappingLocatorService ObjectMappingLocatorService { get; set; }

        [ServiceRequest]
        public IObjectMappingRegisterService ObjectMappingRegisterService { get; set; }

        [ServiceRequest]
        public IRequestRemoteHandlerEngineLocatorService RequestHandlerEngineLocatorService { get; set; }

        [ServiceRequest]
        private IObjectSynchronisationService ObjectSynchronisationService { get; set; }
        #endregion

        #region Save/Submit Operations
        /// <summary>
        /// This method deposits the passed object, which have to be added to the database. Not only business objects can be
        /// deposited but all objects, which have relationships to the business objects.
        /// Deposits mean, nothing will be saved to the database, after this method called. The object will only marked for adding the next
        /// time SubmitChanges will be called. This gives the client the possibility to test multiple changes on business objects even to a set
        /// of business objects, that involve relationship.
        /// </summary>
        /// <param name="obj"></param>
        public void InsertOnSubmit(object obj)
        {
            CurrentDepositedObjectsHaveToBeAdded.Add(obj);
        }

        /// <summary>
        /// This methods deposits the given object, which have to be deleted from the database.
        /// 
        /// Deposits means, nothing will be saved to the database, after this method called. The object will only marked for deleting the next
        /// time SubmitChanges will be called. 
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteOnSubmit(object obj)
        {
            CurrentDepositedObjectsShouldDeleted.Add(obj);
        }

        public void Refresh<T>(T obj) where T : class
        {
            // RefreshInternal is looked up by name, so renaming it or making it non-public makes
            // this lookup return null.
            MethodInfo method = GetType().GetMethod("RefreshInternal");

            // The runtime type of obj is used as the type argument, not T, so the query targets
            // the concrete table; the constraint on RefreshInternal requires that type to derive
            // from SolbenoApplicationObject, or MakeGenericMethod throws.
            MethodInfo genericMethod =
                method.MakeGenericMethod(new Type[] { obj.GetType() });

            genericMethod.Invoke(this, new object[] { obj });
        }

        /// <summary>
        /// The pending changes deposited for the object with this id.
        /// </summary>
        public IList<ChangeSet> GetChangesByNonFullyLoadedObjectById(string oid)
        {
            return CurrentDepositedChangesOfNonFullyLoadedObjects.Where(changeSet => changeSet.oid.ToString() == oid).ToList();
        }

        /// <summary>
        /// Calling this rebuilds the field change tables as a side effect of
        /// GetChangeSetForObjectFields.
        /// </summary>
        public IEnumerable<BaseChangetSet> GetAllPendingChanges()
        {
            List<BaseChangetSet> result = new List<BaseChangetSet>();
            foreach (ChangeSet changeSet in GetChangeSetForObjectFields())
            {
                result.Add(changeSet);
            }

            foreach (ChangeSet changeSet in GetChangeSetForILAwareObjects())
            {
                result.Add(changeSet);
            }

            foreach (DeleteObjectSet deleteObject in GetDeleteObjects())
            {
                result.Add(deleteObject);
            }

            foreach (NewObjectSet newObject in GetNewObjects())
            {
                result.Add(newObject);
            }

            foreach (ChangeCollectionSet changeCollection in GetChangeCollectionSetForILAwareObjects())
            {
                result.Add(changeCollection);
            }

            return result;
        }

        /// <summary>
        /// <para>This methods submits all saved changads on business objects to the database. This methods designed to  be used with 
        /// objects implementing <see cref=" ISolbenoApplicationObject "/>  used from the Server side. 
        /// </para>
        /// <para>
        /// Only objects which depositied, will handled.
        /// </para>
        /// </summary>
        public void SubmitChanges()
        {
            try
            {
                // Order matters: the request must be complete before Process is called, and the
                // lists are cleared only after versions and commit signals are applied.
                #region We have IL-Aware objects
                SubmitChangesRequest changeRequest = new SubmitChangesRequest
                {
                    ChangesByCreationOfObjects = GetNewObjects(),
                    ChangesOnCollection = GetChangeCollectionSetForILAwareObjects()
                };

                List<ChangeSet> generalChanges = new List<ChangeSet>();
                generalChanges.AddRange(GetChangeSetForObjectFields());
                generalChanges.AddRange(GetChangeSetForILAwareObjects());
                // Changes recorded for objects that were never fully loaded travel in the same
                // list as the field and IL-aware changes.
                generalChanges.AddRange(
                    CurrentDepositedChangesOfNonFullyLoadedObjects.ToArray()
                );

                changeRequest.GeneralChanges = generalChanges;
                changeRequest.ChangesByDeletionOfObjects = GetDeleteObjects();

                object result = RequestHandlerEngineLocatorService.GetRemoteEngine().Process(changeRequest);

                // The remote engine is expected to answer with an array of id to version pairs;
                // any other result type makes this cast throw.
                KeyValuePair<string, object>[] newVersions = (KeyValuePair<string, object>[])result;

                Dictionary<string, WeakReference> idToObjectTable = ObjectMappingLocatorService.GetIdToObjectMappingTable();
                
                foreach (KeyValuePair<string, object> pair in newVersions)
                {
                    // Ids unknown to the mapping table are skipped without error.
                    if (idToObjectTable.ContainsKey(pair.Key))
                    {
                        WeakReference weakref = idToObjectTable[pair.Key];
                        // Objects already collected by the garbage collector are skipped, so their
                        // versions are dropped.
                        if (weakref.IsAlive)
                        {
                            if (weakref.Target is IVersionedObject)
                            {
                                ((IVersionedObject)weakref.Target).SetVersion(pair.Value);
                            }
                            else
                            {
                                // A live tracked object without IVersionedObject aborts the loop,
                                // which also skips the clearing below, so all pending changes stay
                                // queued.
                                throw new NotImplementedException(
                                    "Currently, a object used by InterLinq has to implement the IVersiondeObject interface, else no version tracking can be made."
                                );
                            }
                        }
                    }
                };

                // Now iterate over all objects which have to be saved and signalize them the are comitted.
                foreach (object o in CurrentDepositedObjectsHaveChanges.Concat(CurrentDepositedObjectsHaveCollectionChanges))
                {
                    // Only ISolbenoApplicationObject instances receive the commit signal; other
                    // entries are left untouched.
                    if (o is ISolbenoApplicationObject)
                    {
                        ((ISolbenoApplicationObject)o).SignalIsCommited();
                    }
                }
                #endregion

                #region We are done with all changes which have to be committed, now clean up data (commit)

                // We are done now! clear all stuff to avoid reusage of previously add but already saved stuff.
                CurrentDepositedObjectsHaveToBeAdded.Clear();
                // The per-object lookup in _ChangeSetByObjectId is not cleared here and keeps its
                // entries.
                CurrentDepositedObjectsHaveCollectionChanges.Clear();
                CurrentDepositedObjectsHaveChanges.Clear();
                CurrentDepositedChangesOfNonFullyLoadedObjects.Clear();
                CurrentDepositedObjectsShouldDeleted.Clear();
                // The field values sent are the original ones from now on, so they are not sent
                // again over a later change of another client.
                foreach (KeyValuePair<Type, List<KeyValuePair<object, List<KeyValuePair<string, object>>>>> entry in m_ChangeTable.Where(entry => m_OriginalData.ContainsKey(entry.Key)))
                {
                    foreach (KeyValuePair<object, List<KeyValuePair<string, object>>> change in entry.Value)
                    {
                        foreach (KeyValuePair<string, object> item in change.Value)
                        {
                            m_OriginalData[entry.Key][change.Key][item.Key] = item.Value;
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // A version conflict that the ConflictDetectionHandler resolves is submitted
                // again with the resolved objects.
                if (ConflictDetectionHandler != null && ex.Message == VersionConflictMessage && ResolveVersionConflicts())
                {
                    SubmitChanges();
                    return;
                }
                // Every other failure, including the remote call, is routed to the assertion with
                // the message only, and the pending lists are kept.
                Check.AssertException(false, ex.Message);
            }
        }
        #endregion

        #region Deposited data
        public IList<ChangeSet> CurrentDepositedChangesOfNonFullyLoadedObjects
        {
            get { return m_ChangesOfNonFullyLoadedObjects; }
        }

        public IList<object> CurrentDepositedObjectsHaveChanges
        {
            get { return m_ObjectsWithChanges; }
        }

        public IList<object> CurrentDepositedObjectsHaveCollectionChanges
        {
            get { return m_ObjectsWithCollectionChanges; }
        }

        public IList<object> CurrentDepositedObjectsHaveToBeAdded
        {
            get { return m_ObjectsToAdd; }
        }

        public IList<object> CurrentDepositedObjectsShouldDeleted
        {
            get { return m_ObjectsToDelete; }
        }

        /// <summary>
        /// Registers an empty list for the object id the first time it is seen; the change set
        /// itself goes only to the flat list.
        /// </summary>
        public void AddChangeForNotLoadedObject(ChangeSet changeSet)
        {
            CurrentDepositedChangesOfNonFullyLoadedObjects.Add(changeSet);
            // The oid is stringified for the key, so a null oid throws here after the change was
            // already added.
            if (!_ChangeSetByObjectId.ContainsKey(changeSet.oid.ToString()))
            {
                _ChangeSetByObjectId[changeSet.oid.ToString()] = new List<ChangeSet>();
            }
        }
        #endregion

        #region Private fields for internal data storage
        /// <summary>
        /// Keyed by oid.ToString(); entries are created empty and never filled.
        /// </summary>
        private readonly Dictionary<string, List<ChangeSet>> _ChangeSetByObjectId = new Dictionary<string, List<ChangeSet>>();

        private readonly List<ChangeSet> m_ChangesOfNonFullyLoadedObjects = new List<ChangeSet>();
        private readonly List<object> m_ObjectsToAdd = new List<object>();
        private readonly List<object> m_ObjectsToDelete = new List<object>();
        private readonly List<object> m_ObjectsWithChanges = new List<object>();
        private readonly List<object> m_ObjectsWithCollectionChanges = new List<object>();
        #endregion

        #region Internal working method
        /// <summary>
        /// Changes of objects, which are not <see cref="ISolbenoApplicationObject"/> 
        /// </summary>
        private Dictionary<Type, List<KeyValuePair<object, List<KeyValuePair<string, object>>>>> m_ChangeTable;

        private Dictionary<Type, Dictionary<object,Dictionary<string,object>>> m_OriginalData;
        
        /// <summary>
        /// Guards CheckChanges against handling the same object twice when object graphs overlap.
        /// </summary>
        private List<object> m_ProcessedObjects;
        #endregion

        #region private method implementations
        

        /// <summary>
        /// Flattens the object graph rooted at o and records, per type, each field whose value
        /// differs from the cached original.
        /// </summary>
        private void CheckChanges(object o)
        {
            IObjectHierarchyFlattenerService flattener = ObjectHierarchyFlattenerService;
            List<object> parts = flattener.Flatten(o);

                foreach (object obj in parts)
                {
                    if (m_ProcessedObjects.Contains(obj))
                    {
                        continue; //skip them!
                    }
                    else
                    {
                        // Parts without an identity have no id to send their changes under.
                        if (!(obj is IIdentifiable))
                        {
                            continue;
                        }
                        m_ProcessedObjects.Add(obj);
                        Type t = obj.GetType();
                        bool hostContainsChanges = false;

                        KeyValuePair<object, List<KeyValuePair<string, object>>> objReference = new KeyValuePair<object, List<KeyValuePair<string, object>>>(
                            obj,
                            new List<KeyValuePair<string, object>>()
                        );

                        foreach (FieldInfo field in flattener.FieldInfoLookup[t])
                        {
                            // Event and delegate fields are never compared or sent.
                            if (field.FieldType == typeof(System.EventHandler) || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;

                            object objectValue = field.GetValue(obj);

                            // Types without original data report every field as changed.
                            if (m_OriginalData.ContainsKey(t))
                            {
                                // Once a type has original data, every object and field must be
                                // present or the indexers throw KeyNotFoundException.
                                object originalValue = m_OriginalData[t][obj][field.Name];
                                // Null compared with null counts as unchanged; otherwise the
                                // current value's Equals decides, so reference types without
                                // Equals overrides compare by identity.
                                if ((objectValue == null && originalValue != null) || (objectValue != null && !objectValue.Equals(originalValue)))
                                {
                                    objReference.Value.Add(new KeyValuePair<string, object>(field.Name, objectValue));
                                    hostContainsChanges = true;
                                }
                            }
                            else
                            {
                                objReference.Value.Add(new KeyValuePair<string, object>(field.Name, objectValue));
                                hostContainsChanges = true;
                            }
                        };
                        if (hostContainsChanges)
                        {
                            if (!m_ChangeTable.ContainsKey(t))
                            {
                                m_ChangeTable[t] = new List<KeyValuePair<object, List<KeyValuePair<string, object>>>>();
                            }
                            m_ChangeTable[t].Add(objReference);
                        }
                    }
                }
        }

        #endregion

        /// <summary>
        /// Builds a creation set for every ISolbenoApplicationObject reachable from each deposited
        /// object, holding raw field values and the values from GetValues.
        /// </summary>
        private List<NewObjectSet> GetNewObjects()
        {
            List<NewObjectSet> result = new List<NewObjectSet>();
            IObjectHierarchyFlattenerService flattener = ObjectHierarchyFlattenerService;
            IObjectTrackerMetadataService states = ObjectTrackerMetadataService;
            foreach (object obj in CurrentDepositedObjectsHaveToBeAdded)
            {
                List<object> parts = flattener.Flatten(obj);
                foreach (object savedObject in parts)
                    if (savedObject is ISolbenoApplicationObject)
                    {
                        ISolbenoApplicationObject applicationObject = savedObject as ISolbenoApplicationObject;

                        // Only parts created on this side are new; loaded parts the new object
                        // refers to exist on the server already.
                        if (states.GetChangeState(savedObject) == Solbeno.Services.Interfaces.EChangeState.None)
                        {
                            NewObjectSet change = new NewObjectSet()
                            {
                                oid = applicationObject.Id,
                                type = applicationObject.GetType()
                            };

                            change.interlinqcontent = new List<KeyValuePair<string, object>>();
                            change.normalcontent = new List<KeyValuePair<string, object>>();

                            Type t = savedObject.GetType();
                            foreach (FieldInfo field in flattener.FieldInfoLookup[t])
                            {
                                // Fields of this side only (locator, strategy, observers) are not sent.
                                if (field.IsNotSerialized || field.FieldType == typeof(System.EventHandler) || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;

                                object objectValue = field.GetValue(savedObject);
                                change.normalcontent.Add(new KeyValuePair<string, object>(field.Name, objectValue));
                            }
                            foreach (KeyValuePair<string, object> pair in applicationObject.GetValues())
                            {
                                change.interlinqcontent.Add(new KeyValuePair<string, object>(pair.Key, pair.Value));
                            }
                            result.Add(change);
                        }
                    }
            }
            return result;
        }

        /// <summary>
        /// Returns a list of all objects which have to be deleted.
        /// </summary>
        /// <remarks>
        /// This service is not safe with types which can not be resolved to a target type 
        /// </remarks>
        public List<DeleteObjectSet> GetDeleteObjects()
        {
            List<DeleteObjectSet> result = new List<DeleteObjectSet>();

            // Application objects carry their own Id; other objects are known by the id the
            // mapping service holds for them, and one it never saw is on no server to delete.
            foreach (object obj in CurrentDepositedObjectsShouldDeleted)
            {
                string oid;
                ObjectMappingLocatorService.GetObjectToIdMappingTable().TryGetValue(obj, out oid);
                result.Add(
                    new DeleteObjectSet
                    {
                        type = obj.GetType(),
                        oid = obj is ISolbenoApplicationObject ? (obj as ISolbenoApplicationObject).Id : oid
                    }
                );
            }

            return result;
        }

        /// <summary>
        /// Resets the working tables, scans every object with cached original data and yields one
        /// ChangeSet per changed field.
        /// </summary>
        private List<ChangeSet> GetChangeSetForObjectFields()
        {
            // Init tables to store objects which have changed or are marked as deleted.
            m_ProcessedObjects = new List<object>();
            m_ChangeTable = new Dictionary<Type, List<KeyValuePair<object, List<KeyValuePair<string, object>>>>>();
            m_OriginalData = ChangeTrackingCacheService.GetStoreOfNonSolbenoObjectsOriginalData();

            List<ChangeSet> result = new List<ChangeSet>();

            Dictionary<Type, Dictionary<object, Dictionary<string, object>>> objects = ChangeTrackingCacheService.GetStoreOfNonSolbenoObjectsOriginalData();

            foreach (Type type in objects.Keys)
            {
                foreach (object o in objects[type].Keys)
                {
                    CheckChanges(o);
                }
            };

            Dictionary<object, string> objectToId = ObjectMappingLocatorService.GetObjectToIdMappingTable();
            foreach (KeyValuePair<Type, List<KeyValuePair<object, List<KeyValuePair<string, object>>>>> entry in m_ChangeTable)
            {
                foreach (KeyValuePair<object, List<KeyValuePair<string, object>>> change in entry.Value)
                {
                    foreach (KeyValuePair<string, object> item in change.Value)
                    {

                        string oid = null;
                        // Application objects carry their own Id; other objects need an entry in
                        // the mapping service's table, or the whole scan throws.
                        if (change.Key is ISolbenoApplicationObject)
                        {
                            oid = (change.Key as ISolbenoApplicationObject).Id;
                        }
                        else
                        {
                            // We should look up the id now in local id-intermediate table, maintained by the object mapping service.
                            if (objectToId.ContainsKey(change.Key))
                            {
                                oid = objectToId[change.Key];
                            }
                            else
                            {
                                throw new Exception("Can not get Id of Object from MapperService");
                            }
                        }

                        ChangeSet changeSet = new ChangeSet()
                        {
                            oid = oid,
                            field = item.Key,
                            newvalue = item.Value
                        };

                        result.Add(changeSet);
                    }
                }
            }

            return result;
        }

        private List<ChangeSet> GetChangeSetForILAwareObjects()
        {
            List<ChangeSet> result = new List<ChangeSet>();

            // The cast requires every object in the list to be a SolbenoApplicationObject.
            foreach (SolbenoApplicationObject changedBusinessObject in CurrentDepositedObjectsHaveChanges.Distinct())
            {
                result.AddRange(ObjectTrackerMetadataService.GetChangeSet(changedBusinessObject));
            }

            return result;
        }

        private List<ChangeCollectionSet> GetChangeCollectionSetForILAwareObjects()
        {
            List<ChangeCollectionSet> result = new List<ChangeCollectionSet>();

            foreach (SolbenoApplicationObject changedBusinessObject in CurrentDepositedObjectsHaveCollectionChanges.Distinct())
            {
                result.AddRange(ObjectTrackerMetadataService.GetChangeCollectionSet(changedBusinessObject));
            }

            return result;
        }

        #region Remoting Interfaces Implementation (must be same as token)

        /// <summary>
        /// This method deposits the passed object, which have to be added to the database. Not only business objects can be
        /// deposited but all objects, which have relationships to the business objects.
        /// Deposits mean, nothing will be saved to the database, after this method called. The object will only marked for adding the next
        /// time SubmitChanges will be called. This gives the client the possibility to test multiple changes on business objects even to a set
        /// of business objects, that involve relationship.
        /// </summary>
        /// <param name="obj"></param>
        public void InsertOnSubmit(ISolbenoApplicationObject obj)
        {
            CurrentDepositedObjectsHaveToBeAdded.Add(obj);
        }

        /// <summary>
        /// This methods deposits the given object, which have to be deleted from the database.
        /// 
        /// Deposits means, nothing will be saved to the database, after this method called. The object will only marked for deleting the next
        /// time SubmitChanges will be called. 
        /// </summary>
        /// <param name="obj"></param>
        public void DeleteOnSubmit(ISolbenoApplicationObject obj)
        {
            CurrentDepositedObjectsShouldDeleted.Add(obj);
        }

        /// <summary>
        /// Marking the id invalid first makes the following query fetch fresh data instead of a
        /// cached copy; Single throws if the id matches no row or several. The server's state then
        /// takes effect on obj; over unsubmitted local changes the ConflictDetectionHandler, when
        /// set, decides.
        /// </summary>
        public void RefreshInternal<T>(T obj) where T : SolbenoApplicationObject
        {
            ObjectSynchronisationService.MarkObjectAsInvalid(obj.Id);

            // Lets simulate a refresh via re-query target object
            ISolbenoApplicationObject serverObject = ReloadInternal(obj);

            object resolvedObject = serverObject;
            if (ConflictDetectionHandler != null && ObjectTrackerMetadataService.GetChangeSet(obj).Length > 0)
            {
                ConflictDetectionHandler(EAction.Refresh, obj, serverObject, out resolvedObject);
            }
            TakeOverResolvedObject(obj, serverObject, resolvedObject);
        }

        /// <summary>
        /// Queries the server's current state of obj as an object of its own; obj stays the object
        /// its id is mapped to. Single throws if the id matches no row or several.
        /// </summary>
        public T ReloadInternal<T>(T obj) where T : SolbenoApplicationObject
        {
            InterLinq.IQueryHandler queryHandler = QueryHandlerLocatorService.GetQueryHandler();

            T serverObject = queryHandler.GetTable<T>().Single(o => o.Id == (obj as IIdentifiable).Id);
            ObjectMappingRegisterService.AddMapping(obj.Id, obj);
            return serverObject;
        }
        #endregion


        #region IChangeHandlerService Members


        public event _ConflictDetectionHandler ConflictDetectionHandler;

        /// <summary>
        /// Whether the server's version of the object differs from the client's.
        /// </summary>
        public bool IsThereaNewVersionAvailableForThisObject(object obj)
        {
            return !((IVersionedObject)Reload(obj)).CurrentVersionMatchs(((IVersionedObject)obj).GetVersion());
        }
        #endregion

        #region Version conflicts
        private const string VersionConflictMessage = "Version Conflict! Can not update object.";

        /// <summary>
        /// Asks the ConflictDetectionHandler about every changed object the server holds a newer
        /// version of and lets the object it resolves to take effect; false when there was none.
        /// </summary>
        private bool ResolveVersionConflicts()
        {
            bool resolvedAny = false;
            foreach (ISolbenoApplicationObject obj in CurrentDepositedObjectsHaveChanges.ToArray())
            {
                var serverObject = (ISolbenoApplicationObject)Reload(obj);
                if (serverObject.CurrentVersionMatchs(obj.GetVersion()))
                {
                    continue;
                }
                object resolvedObject;
                ConflictDetectionHandler(EAction.Update, obj, serverObject, out resolvedObject);
                TakeOverResolvedObject(obj, serverObject, resolvedObject);
                resolvedAny = true;
            }
            return resolvedAny;
        }

        /// <summary>
        /// obj gets the server's version. When another object than obj was chosen, obj takes its
        /// values and drops its own changes; when obj was chosen, its changes are now made on the
        /// server's version.
        /// </summary>
        private void TakeOverResolvedObject(ISolbenoApplicationObject obj, ISolbenoApplicationObject serverObject, object resolvedObject)
        {
            if (resolvedObject != obj)
            {
                foreach (var kvp in ((ISolbenoApplicationObject)resolvedObject).GetValues())
                {
                    // Through the strategy, so taking over the values is not recorded as a change.
                    obj.UsedDataHandlingStrategy.SetValue(kvp.Key, kvp.Value);
                }
                ObjectTrackerMetadataService.RemoveChangeSets(obj);
                CurrentDepositedObjectsHaveChanges.Remove(obj);
            }
            else
            {
                foreach (ChangeSet changeSet in ObjectTrackerMetadataService.GetChangeSet(obj))
                {
                    changeSet.version = serverObject.GetVersion();
                }
            }
            obj.SetVersion(serverObject.GetVersion());
        }

        private object Reload(object obj)
        {
            return GetType().GetMethod("ReloadInternal").MakeGenericMethod(new Type[] { obj.GetType() }).Invoke(this, new object[] { obj });
        }
        #endregion
    }
}
