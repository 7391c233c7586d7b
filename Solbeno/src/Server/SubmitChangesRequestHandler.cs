using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Types;
using InterLinq.Base;
using InterLinq.Services.Interface;

namespace Solbeno.Server.Services.Impl
{
    /// <summary>
    /// Applies a client's submit to the backend provider: creations, deletions, collection changes
    /// and field changes, in this order. The objects are found by Id in this client's object
    /// mapping, which holds every object the server sent to it. Versions are checked before
    /// anything is applied, so a stale submit changes nothing; every changed object's version is
    /// then raised once. The answer is the new versions by Id.
    /// </summary>
    public class SubmitChangesRequestHandler : RequestHandler<SubmitChangesRequest>
    {
        protected override object OnProcessRequest(SubmitChangesRequest request, IServiceLocatorService serviceLocator)
        {
            IBackendProvider backendProvider = serviceLocator.GetRegisteredService<IBackendProviderRegisterService>().GetBackendProvider();
            Dictionary<string, WeakReference> idToObject = serviceLocator.GetRegisteredService<IObjectMappingLocatorService>().GetIdToObjectMappingTable();
            IObjectMappingRegisterService mappingRegister = serviceLocator.GetRegisteredService<IObjectMappingRegisterService>();
            FieldInfoLookupTable fieldInfoLookup = serviceLocator.GetRegisteredService<IObjectHierarchyFlattenerService>().FieldInfoLookup;

            var result = new List<KeyValuePair<string, object>>();
            lock (backendProvider)
            {
                // Objects not held by the server (e.g. the elements added to a list in this
                // submit, which bring their values with them) get no field changes.
                var changedObjects = new Dictionary<string, object>();
                foreach (ChangeSet change in request.GeneralChanges)
                {
                    object stored = Find(idToObject, change.oid);
                    if (stored == null)
                    {
                        continue;
                    }
                    Check.AssertException(!(stored is IVersionedObject) || (stored as IVersionedObject).CurrentVersionMatchs(change.version),
                        "Version Conflict! Can not update object.");
                    changedObjects[change.oid.ToString()] = stored;
                }

                foreach (NewObjectSet creation in request.ChangesByCreationOfObjects)
                {
                    object created = FormatterServices.GetUninitializedObject(creation.type);
                    foreach (KeyValuePair<string, object> content in creation.normalcontent)
                    {
                        FieldInfo field = Array.Find(fieldInfoLookup[creation.type], f => f.Name == content.Key);
                        if (field != null)
                        {
                            field.SetValue(created, content.Value);
                        }
                    }
                    foreach (KeyValuePair<string, object> content in creation.interlinqcontent)
                    {
                        (created as ISolbenoApplicationObject).SetValue(content.Key, content.Value);
                    }
                    backendProvider.AddObject(creation.type, created);
                    mappingRegister.AddMapping(creation.oid, created);
                }

                foreach (DeleteObjectSet deletion in request.ChangesByDeletionOfObjects)
                {
                    object stored = Find(idToObject, deletion.oid);
                    if (stored != null)
                    {
                        backendProvider.DeleteObject(deletion.type, stored);
                    }
                }

                foreach (ChangeCollectionSet collectionChange in request.ChangesOnCollection)
                {
                    var owner = Find(idToObject, collectionChange.oidOfCollectionObject) as ISolbenoApplicationObject;
                    if (owner == null)
                    {
                        continue;
                    }
                    var list = (IList)owner.GetValue(collectionChange.fieldContainingCollection);
                    object value = Resolve(idToObject, collectionChange.newvalue);
                    switch (collectionChange.operation)
                    {
                        case ECollectionChangeOperation.Set: list[collectionChange.indexToOperateOn] = value; break;
                        case ECollectionChangeOperation.Insert: list.Add(value); break;
                        case ECollectionChangeOperation.InsertAt: list.Insert(collectionChange.indexToOperateOn, value); break;
                        case ECollectionChangeOperation.Remove: list.Remove(value); break;
                        case ECollectionChangeOperation.RemoveAt: list.RemoveAt(collectionChange.indexToOperateOn); break;
                    }
                    // An element new to the server is known by its Id from now on.
                    if (value is ISolbenoApplicationObject && Find(idToObject, (value as ISolbenoApplicationObject).Id) == null)
                    {
                        mappingRegister.AddMapping((value as ISolbenoApplicationObject).Id, value);
                    }
                    changedObjects[owner.Id] = owner;
                }

                foreach (ChangeSet change in request.GeneralChanges)
                {
                    object stored;
                    if (!changedObjects.TryGetValue(change.oid.ToString(), out stored))
                    {
                        continue;
                    }
                    object value = Resolve(idToObject, change.newvalue);
                    if (stored is ISolbenoApplicationObject)
                    {
                        (stored as ISolbenoApplicationObject).SetValue(change.field, value);
                    }
                    else
                    {
                        Array.Find(fieldInfoLookup[stored.GetType()], f => f.Name == change.field).SetValue(stored, value);
                    }
                }

                foreach (KeyValuePair<string, object> changed in changedObjects)
                {
                    if (changed.Value is IVersionedObject)
                    {
                        result.Add(new KeyValuePair<string, object>(changed.Key, (changed.Value as IVersionedObject).IncreaseVersion()));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The live object mapped to the Id, or null.
        /// </summary>
        private static object Find(Dictionary<string, WeakReference> idToObject, object id)
        {
            WeakReference reference;
            if (id != null && idToObject.TryGetValue(id.ToString(), out reference))
            {
                return reference.Target;
            }
            return null;
        }

        /// <summary>
        /// An application object sent by the client stands for the server's object with its Id,
        /// where the server holds one.
        /// </summary>
        private static object Resolve(Dictionary<string, WeakReference> idToObject, object value)
        {
            if (value is ISolbenoApplicationObject)
            {
                return Find(idToObject, (value as ISolbenoApplicationObject).Id) ?? value;
            }
            return value;
        }
    }
}
