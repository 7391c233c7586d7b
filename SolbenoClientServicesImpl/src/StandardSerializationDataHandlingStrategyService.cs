/*
 * Copies an application object's values out into a key-value dictionary for transfer. It also
 * writes such a dictionary back into an object, first giving a SolbenoApplicationObject a
 * StandardDataHandlingStrategy.
 */
using System;
using System.Collections.Generic;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;
namespace Solbeno.Client.Services.Impl
{
    public class StandardSerializationDataHandlingStrategyService: Service, ISerializationDataHandlingStrategyService
    {
        /// <summary>
        /// The values of the application object by key.
        /// </summary>
        public Dictionary<string, object> GetDataToTransferFromObject(object obj)
        {
            // A new dictionary is built, so later edits to it do not reach the object; a key
            // repeated by GetValues makes Add throw.
            var data = new Dictionary<string, object>();
            foreach (var kvp in (obj as ISolbenoApplicationObject).GetValues())
            {
                data.Add(kvp.Key, kvp.Value);
            }
            return data;
        }

        public void RestoreObjectFromTransferedData(object obj, Dictionary<string, object> data)
        {
            ISolbenoApplicationObject iObject = obj as ISolbenoApplicationObject;
            // Only a SolbenoApplicationObject receives a strategy; other
            // ISolbenoApplicationObject implementations are filled by SetValue alone.
            if (iObject is SolbenoApplicationObject)
        {
                (iObject as SolbenoApplicationObject).UsedDataHandlingStrategy = new StandardDataHandlingStrategy(iObject);
            }
            // Runs after the strategy is set, so each SetValue goes through it.
            foreach (var kvp in data)
            {
                iObject.SetValue(kvp.Key, kvp.Value);
            }
        }
    }
}
