/*
 * Restores a transferred object for lazy loading. RestoreObjectFromTransferedData gives a
 * SolbenoApplicationObject a LazyLoadingDataHandlingStrategy closed over its runtime type and fed
 * with the injected ObservableCollectionCreatorService. It then writes each transferred key and
 * value back through SetValue.
 */
using System;
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Velrato.Services;
 using Solbeno.Services.Impl;
 using Velrato.Diagnostics.Interfaces;

using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    public class LazyLoadingSerializationDataHandlingStrategyService : Service, ISerializationDataHandlingStrategyService
    {
        [ServiceRequest]
        public IObservableCollectionCreatorService ObservableCollectionCreatorService { get; set; }

        /// <summary>
        /// Either this constructor or the [ServiceRequest] property must supply the creator; the
        /// parameterless constructor leaves it null until it is injected, which the check in
        /// RestoreObjectFromTransferedData catches.
        /// </summary>
        public LazyLoadingSerializationDataHandlingStrategyService(IObservableCollectionCreatorService observableCollectionCreatorService)
        {
            ObservableCollectionCreatorService = observableCollectionCreatorService;
        }

        public LazyLoadingSerializationDataHandlingStrategyService() { }


        public Dictionary<string, object> GetDataToTransferFromObject(object obj)
        {
            throw new NotImplementedException();
        }

        public void RestoreObjectFromTransferedData(object obj, Dictionary<string, object> data)
        {
            Check.ArgumentNotNull(ObservableCollectionCreatorService, "ObservableCollectionCreatorService");
            
            ISolbenoApplicationObject iObject = obj as ISolbenoApplicationObject;
            Check.ArgumentNotNull(iObject, "iObject");
            var objectType = iObject.GetType();
            if (obj is SolbenoApplicationObject)
            {
                // The generic argument is the runtime type, so a subclass Order yields
                // LazyLoadingDataHandlingStrategy<Order>, built through its constructor that takes
                // the object and the creator.
                var dataHandlingStrategyType = typeof (LazyLoadingDataHandlingStrategy<>).MakeGenericType(new Type[] {objectType});
                 (iObject as SolbenoApplicationObject).UsedDataHandlingStrategy = (IDataHandlingStrategy)Activator.CreateInstance(dataHandlingStrategyType, new object[] { iObject, ObservableCollectionCreatorService });
            }
            // The strategy is assigned before this loop, so every SetValue runs with it in place;
            // keys absent from data are not touched.
            foreach (var kvp in data)
            {
                iObject.SetValue(kvp.Key, kvp.Value);
            }
        }
    }
}
