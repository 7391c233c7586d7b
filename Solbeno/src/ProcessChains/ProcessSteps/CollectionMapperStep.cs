/*
 * Registers each object of an arrived CollectionTransporter in the object mapping register and
 * restores its transferred data. Each entity in Values is flattened. Each resulting object is
 * mapped under the UniqueIdentifier recorded by the sender, or under a fresh GUID if none was
 * recorded. Application objects with an entry in TransferedData get this side's service locator
 * and their data back. The register is held through Monitor for the whole loop, and afterwards the
 * transporter is handed to the base step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Types;
using Utils;
using InterLinq.Types;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class CollectionMapperStep : ProcessStep<CollectionTransporter>
    {
        #region Implementation of IService

        #region ServiceLocatorService
        private IServiceLocatorService m_ServiceLocatorService;

        [ServiceRequest]
        public IServiceLocatorService ServiceLocatorService
        {
            get { return m_ServiceLocatorService; }
            set { m_ServiceLocatorService = value; }
        }
        #endregion ServiceLocatorService

        #region ObjectMappingRegisterService
        private IObjectMappingRegisterService m_ObjectMappingRegisterService;

        [ServiceRequest]
        public IObjectMappingRegisterService ObjectMappingRegisterService
        {
            get { return m_ObjectMappingRegisterService; }
            set { m_ObjectMappingRegisterService = value; }
        }
        #endregion ObjectMappingRegisterService

        #region ObjectHierarchyFlattenerService
        private IObjectHierarchyFlattenerService m_ObjectHierarchyFlattenerService;

        [ServiceRequest]
        public IObjectHierarchyFlattenerService ObjectHierarchyFlattenerService
        {
            get { return m_ObjectHierarchyFlattenerService; }
            set { m_ObjectHierarchyFlattenerService = value; }
        }
        #endregion ObjectHierarchyFlattenerService

        #region SerializationDataHandlingStrategyService
        private ISerializationDataHandlingStrategyService m_SerializationDataHandlingStrategyService;

        [ServiceRequest]
        public ISerializationDataHandlingStrategyService SerializationDataHandlingStrategyService
        {
            get { return m_SerializationDataHandlingStrategyService; }
            set { m_SerializationDataHandlingStrategyService = value; }
        }
        #endregion SerializationDataHandlingStrategyService

        /// <summary>
        /// Resolves the register and the strategy from the locator. ObjectHierarchyFlattenerService
        /// is not resolved here and must be set through its property before OnProcess runs.
        /// </summary>
        public CollectionMapperStep(IServiceLocatorService ctx)
        {
            ServiceLocatorService = ctx;
            ObjectMappingRegisterService = ctx.GetRegisteredService<IObjectMappingRegisterService>();
            SerializationDataHandlingStrategyService = ctx.GetRegisteredService<ISerializationDataHandlingStrategyService>();
        }

        /// <summary>
        /// Leaves all services null, so they must be set through the properties.
        /// </summary>
        public CollectionMapperStep()
        {
        }
        #endregion Implementation of IService

        protected override CollectionTransporter OnProcess(CollectionTransporter toProcess)
        {
            //registry is a critical section, as we may have many requests from multiple clients to process
            Monitor.Enter(ObjectMappingRegisterService);

            // Enter is taken before the try, so finally only calls Exit once the lock is held, and
            // an exception inside the loop still releases it.
            try
            {
                //add flat objects to the registry; reference them by ID
                foreach (var entity in toProcess.Values)
                {
                    foreach (var obj in ObjectHierarchyFlattenerService.Flatten(entity))
                    {
                        // The default Guid.NewGuid() is evaluated on every call, even when
                        // metadata is found. An object with no recorded identifier gets a new
                        // random one and so a new mapping.
                        var identifier = toProcess.TransferedMetadata.GetMetadata<string>(obj, "UniqueIdentifier", Guid.NewGuid().ToString());
                        ObjectMappingRegisterService.AddMapping(identifier, obj);
                        // Called for every flattened object; objects that are not application
                        // objects return at once inside RestoreTransferedData.
                        RestoreTransferedData(obj, toProcess.TransferedData, SerializationDataHandlingStrategyService, ServiceLocatorService);
                    }
                }
            }
            finally
            {
                Monitor.Exit(ObjectMappingRegisterService);
            }

            // Returns what the base step produces for the transporter, after the lock is released.
            return base.OnProcess(toProcess);
        }

        /// <summary>
        /// Gives an arrived application object this side's service locator and its transferred
        /// data, set through the data handling strategy (which e.g. makes its lists observable).
        /// </summary>
        internal static void RestoreTransferedData(object obj, Dictionary<string, Dictionary<string, object>> transferedData,
            ISerializationDataHandlingStrategyService strategyService, IServiceLocatorService serviceLocator)
        {
            var applicationObject = obj as SolbenoApplicationObject;
            // Only instances of SolbenoApplicationObject whose Id appears in transferedData are
            // restored; all other objects are left unchanged.
            if (applicationObject == null || !transferedData.ContainsKey(applicationObject.Id))
            {
                return;
            }
            // The locator is attached before the strategy writes the stored entries back onto the
            // object.
            applicationObject.AttachedServiceLocatorService = serviceLocator;
            strategyService.RestoreObjectFromTransferedData(applicationObject, transferedData[applicationObject.Id]);
        }
    }
}
