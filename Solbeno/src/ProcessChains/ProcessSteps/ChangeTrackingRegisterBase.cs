/*
 * Walks an object graph and brings each application object it reaches under change tracking.
 * HandleSolbenoApplicationObject and HandleObject call each other. Application objects are handled
 * directly and their values walked, while other reference objects are flattened and each object
 * reachable from them is sent to the matching method. Callers pass one handledObjects list that
 * both methods share for the whole walk, so each object is handled once and cycles end.
 */
#region USINGS
#region SYSTEM USINGS
using System;
using System.Collections.Generic;
using Velrato.Diagnostics.Interfaces;
using System.Linq;
#endregion SYSTEM USINGS
#region SOLBENO USINGS
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Services.Interfaces;
using Velrato.Utils.Interfaces;
#endregion SOLBENO USINGS
#region UTILS USINGS
using Utils;
#endregion UTILS USINGS
#endregion USINGS
namespace Solbeno.ProcessChains.ProcessSteps
{
    public class ChangeTrackingRegisterBase<T> : ProcessStep<T>
    {
        #region PROPERTIES
        /// <summary>
        /// Not used by any method; callers pass their own handledObjects list instead.
        /// </summary>
        private List<object> m_handledObjects = new List<object>();

        #region IService

        #region ObjectTrackerService
        /// <summary>
        /// Registered as the set-value observer of each handled application object.
        /// </summary>
        private IAppliedChangesOnObjectsCollectorService m_ObjectTrackerService;

        [ServiceRequest]
        private IAppliedChangesOnObjectsCollectorService
            ObjectTrackerService
        {
            get { return m_ObjectTrackerService; }
            set { m_ObjectTrackerService = value; }
        }
        #endregion ObjectTrackerService

        #region ObjectTrackerMetadataService
        /// <summary>
        /// Marks each handled application object as fully loaded.
        /// </summary>
        private IObjectTrackerMetadataService m_ObjectTrackerMetadataService;

        [ServiceRequest]
        private IObjectTrackerMetadataService ObjectTrackerMetadataService
        {
            get { return m_ObjectTrackerMetadataService; }
            set { m_ObjectTrackerMetadataService = value; }
        }
        #endregion ObjectTrackerMetadataService

        #region ChangeHandlerService
        private IChangeHandlerService m_ChangeHandlerService;

        [ServiceRequest]
        private IChangeHandlerService ChangeHandlerService
        {
            get { return m_ChangeHandlerService; }
            set { m_ChangeHandlerService = value; }
        }
        #endregion ChangeHandlerService

        #region ChangeHandlerDiagnosticsService
        /// <summary>
        /// Supplies, by object Id, the changes recorded while the object was not fully loaded.
        /// </summary>
        private IChangeHandlerDiagnosticsService m_ChangeHandlerDiagnosticsService;

        [ServiceRequest]
        private IChangeHandlerDiagnosticsService ChangeHandlerDiagnosticsService
        {
            get { return m_ChangeHandlerDiagnosticsService; }
            set { m_ChangeHandlerDiagnosticsService = value; }
        }
        #endregion ChangeHandlerDiagnosticsService

        #region ObjectHierarchyFlattenerService
        /// <summary>
        /// Gives HandleObject the objects reachable from an object that is not an application
        /// object.
        /// </summary>
        private IObjectHierarchyFlattenerService m_ObjectHierarchyFlattenerService;

        [ServiceRequest]
        private IObjectHierarchyFlattenerService ObjectHierarchyFlattenerService
        {
            get { return m_ObjectHierarchyFlattenerService; }
            set { m_ObjectHierarchyFlattenerService = value; }
        }
        #endregion ObjectHierarchyFlattenerService
        #endregion IService
        #endregion PROPERTIES
        #region METHODS
        /// <summary>
        /// The visit check uses List.Contains, so an object already in the list returns at once.
        /// For example, when A refers to B and B refers back to A, the walk from B finds A in the
        /// list and stops.
        /// </summary>
        protected void HandleSolbenoApplicationObject(ISolbenoApplicationObject obj, List<object> handledObjects)
        {
            if (handledObjects.Contains(obj))
            {
                return;
            }

            // The object is added before any recursion, so a cycle leading back to it stops at the
            // check above.
            handledObjects.Add(obj);

            //access changes to see what is modified in this object
            foreach (var change in ChangeHandlerDiagnosticsService.GetChangesByNonFullyLoadedObjectById(obj.Id))
            {
                //set the new modified value
                obj.SetValue(change.field, change.newvalue);
            }

            //register for further tracking changes
            obj.RegisterSetValueObserver(ObjectTrackerService);

            // The recorded changes are replayed and the observer registered before this state is
            // set, so the replayed values are in place before the object counts as fully loaded.
            ObjectTrackerMetadataService.SetChangeState(obj, EChangeState.dataFullyLoaded);

            //check all values of the object
            foreach (var keyvalue in obj.GetValues())
            {
                //upon interlinq object - recurse
                if (keyvalue.Value is ISolbenoApplicationObject)
                {
                    HandleSolbenoApplicationObject(keyvalue.Value as ISolbenoApplicationObject, handledObjects);
                }
                    //upon other non-primitive values - handle them
                else if (!(keyvalue.Value is ValueType ||
                          keyvalue.Value is string) &&
                         keyvalue.Value != null)
                {
                    // Value types, strings and nulls are left alone; any other reference value
                    // goes through HandleObject.
                    HandleObject(keyvalue.Value, handledObjects);
                }
            }
        }

        /// <summary>
        /// Callers pass objects that are not application objects. Each object in the flattened tree
        /// is sent on according to its kind, and all calls share the same handledObjects list.
        /// </summary>
        protected void HandleObject(object obj, List<object> handledObjects)
        {
            if (handledObjects.Contains(obj))
            {
                return;
            }

            handledObjects.Add(obj);

            var flatObjTree = ObjectHierarchyFlattenerService.Flatten(obj);
            foreach (var currObj in flatObjTree)
            {
                if (currObj is ISolbenoApplicationObject)
                {
                    HandleSolbenoApplicationObject(currObj as ISolbenoApplicationObject, handledObjects);
                }
                else
                {
                    // The flattened list can hold obj itself, which is already in handledObjects,
                    // so it is skipped here instead of being recursed into.
                    if (obj == currObj) { continue; }
                    HandleObject(currObj, handledObjects);
                }
            }
        }
        #endregion METHODS
    }
}
