/*
 * On the receiving side, takes a transported single object, registers it in the shared identity
 * map under its transferred identifier, and then restores transferred data onto every application
 * object reachable from it. Only the root value is mapped; the flattened objects get data restored
 * but no mapping of their own. This differs from CollectionMapperStep, which maps every flattened
 * object. The container is then passed unchanged to the base step's OnProcess.
 */
using System;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Serialisation;
using Solbeno.Types;
using Utils;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class ObjectMapperStep : ProcessStep<ObjectTransportContainer>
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
        /// All four services are filled from the locator here, so a step built this way needs no
        /// later injection.
        /// </summary>
        public ObjectMapperStep(IServiceLocatorService ctx)
        {
            ServiceLocatorService = ctx;
            ObjectMappingRegisterService = ctx.GetRegisteredService<IObjectMappingRegisterService>();
            ObjectHierarchyFlattenerService = ctx.GetRegisteredService<IObjectHierarchyFlattenerService>();
            SerializationDataHandlingStrategyService = ctx.GetRegisteredService<ISerializationDataHandlingStrategyService>();
        }

        /// <summary>
        /// This constructor leaves every service null, so they must come through the ServiceRequest
        /// properties before OnProcess runs.
        /// </summary>
        public ObjectMapperStep()
        {
        }
        #endregion Implementation of IService

        protected override ObjectTransportContainer OnProcess(ObjectTransportContainer toProcess)
        {
            // Value types, strings and null carry no identity and are not mapped.
            if (toProcess.Value is ValueType ||
                toProcess.Value is string ||
                toProcess.Value == null)
            {
                return base.OnProcess(toProcess);
            }

            // The identifier comes from the metadata attached on the sending side; the object must
            // already carry a "UniqueIdentifier" entry.
            var identifier = toProcess.TransferedMetadata.GetMetadata<string>(toProcess.Value, "UniqueIdentifier");

            // Adds the object to the shared identity map under that identifier.
            ObjectMappingRegisterService.AddMapping(identifier, toProcess.Value);

            foreach (var obj in ObjectHierarchyFlattenerService.Flatten(toProcess.Value))
            {
                // RestoreTransferedData skips an object that is not a SolbenoApplicationObject or
                // whose Id has no entry in TransferedData. For example, if the flattened list
                // holds A with Id "1", which has an entry, and B, which is a plain object, only A
                // gets this step's locator attached and its data restored.
                CollectionMapperStep.RestoreTransferedData(obj, toProcess.TransferedData, SerializationDataHandlingStrategyService, ServiceLocatorService);
            }

            // The mapped path and the early return both end in the base step, so the chain always
            // gets the container back.
            return base.OnProcess(toProcess);
        }

    }
}
