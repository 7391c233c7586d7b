/*
 * Wraps an outgoing collection in a CollectionTransporter, whose constructor does the flattening,
 * identifier registration and data collection. A collection whose runtime type name carries the
 * prefix of C# anonymous types is refused.
 */
using System.Collections;
using Velrato.Core.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Services;
using Solbeno.Services.Interfaces;
using Utils;
using Velrato.Diagnostics.Interfaces;
using InterLinq.Types;
using InterLinq.Expressions;
using System.Linq.Expressions;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class DecorateCollection : ProcessStepConverter<IEnumerable, CollectionTransporter>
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

        /// <summary>
        /// ServiceLocatorService is the only service Convert uses. It is passed to the transporter,
        /// which resolves its own helpers from it.
        /// </summary>
        public DecorateCollection(IServiceLocatorService ctx)
        {
            ServiceLocatorService = ctx;
            ObjectMappingLocatorService = ctx.GetRegisteredService<IObjectMappingLocatorService>();
        }

        /// <summary>
        /// Leaves ServiceLocatorService null, so it must be set through its property before Convert
        /// runs.
        /// </summary>
        public DecorateCollection()
        {
        }
        #endregion Implementation of IService

        /// <summary>
        /// does the transporter instantiation
        /// </summary>
        /// <param name="toProcess"></param>
        /// <returns></returns>
        protected override CollectionTransporter Convert(IEnumerable toProcess)
        {
            return new CollectionTransporter(ServiceLocatorService, toProcess);
        }

        public override bool CanProcess(IEnumerable toProcess)
        {
            // Requires the base check as well; a type named <>f__AnonymousType0 would start with
            // the prefix and be refused.
            return base.CanProcess(toProcess) && !(toProcess.GetType().Name.StartsWith("<>f__AnonymousType"));
        }
    }
}
