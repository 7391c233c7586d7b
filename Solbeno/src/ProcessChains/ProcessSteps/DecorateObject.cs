using System.Collections;
using Velrato.Core.Interfaces;
using Velrato.Services;
using Solbeno.Services.Interfaces;
using Solbeno.Serialisation;
using Utils;

namespace Solbeno.ProcessChains.ProcessSteps
{
    /// <summary>
    /// Pipeline step that wraps a single result (anything but a collection) in an
    /// ObjectTransportContainer, which registers identities and transfer data for every object
    /// reachable from it.
    /// </summary>
    public class DecorateObject : ProcessStepConverter<object, ObjectTransportContainer>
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

        #region ObjectMappingLocatorService
        private IObjectMappingLocatorService m_ObjectMappingLocatorService;

        [ServiceRequest]
        public IObjectMappingLocatorService ObjectMappingLocatorService
        {
            get { return m_ObjectMappingLocatorService; }
            set { m_ObjectMappingLocatorService = value; }
        }
        #endregion ObjectMappingLocatorService

        #endregion Implementation of IService

        protected override ObjectTransportContainer Convert(object toProcess)
        {
            return new ObjectTransportContainer(ServiceLocatorService, toProcess, ObjectMappingLocatorService);
        }

        /// <summary>
        /// Collections (and strings) are left to DecorateCollection.
        /// </summary>
        public override bool CanProcess(object toProcess)
        {
            return base.CanProcess(toProcess) && !(toProcess is IEnumerable);
        }
    }
}
