/*
 * Wraps a plain List<T> held in a parent object's field in an ObservableList<T>, so later adds,
 * inserts and removals on it are reported to the injected change collector. Anything else is
 * handed back as it came.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbeno.Services.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Services.Impl;
using Velrato.Diagnostics.Interfaces;

using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    public class ObservableCollectionCreatorService : Service, IObservableCollectionCreatorService
    {
        [ServiceRequest]
        public IAppliedChangesOnObjectsCollectorService ObjectTrackerService { get; set; }

        public ObservableCollectionCreatorService(IAppliedChangesOnObjectsCollectorService observer)
        {
            ObjectTrackerService = observer;
        }

        public ObservableCollectionCreatorService() { }

        public object ConvertToObservableCollection(object collection, object parentObject, string parentObjectKey)
        {
            if (collection is IList)
            {
                Type collectionType = collection.GetType();
                if (collectionType.IsGenericType)
                {
                    Type[] genericTypes = collectionType.GetGenericArguments();
                    if (genericTypes.Length == 1)
                    {
                        Type genericType = genericTypes[0];
                        Type plainListType = typeof (List<>).MakeGenericType(new Type[] {genericType});
                        // Only the exact List<T> type matches. Arrays, which are not generic
                        // types, subclasses and an ObservableList<T> that is already wrapped are
                        // returned unchanged, so converting twice does not wrap twice.
                        if (collectionType == plainListType)
                        {
                            Type observableListType = typeof (ObservableList<>).MakeGenericType(new Type[] {genericType});
                            IList observableList = (IList) Activator.CreateInstance(observableListType, new object[] { ObjectTrackerService, parentObject, parentObjectKey });
                            // The copy goes through the non-generic IList, which ObservableList<T>
                            // does not re-implement, so the items reach List<T>'s own Add and no
                            // add entries are recorded for them.
                            foreach (object item in collection as IList)
                            {
                                observableList.Add(item);
                            }
                            return observableList;
                        }
                    }
                }
            }
            return collection;
        }
    }
}
