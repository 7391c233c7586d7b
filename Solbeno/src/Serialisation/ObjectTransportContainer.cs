/*
 * Packages an object for transport, with all the work done in the constructor. Value types,
 * strings and null are stored as they are. Any other object is first converted if it is an
 * expression, then flattened into a tree. Each tree entry gets its identity recorded as metadata
 * and registered in the mapping service, and each application object adds its transfer data under
 * its Id.
 */
using Velrato.Core.Interfaces;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Solbeno.Serialisation
{
    [Serializable]
    public class ObjectTransportContainer
    {
        /// <summary>
        /// Marked non-serialized, so this field is null after deserialization. It is only assigned
        /// on the non-primitive path.
        /// </summary>
        [NonSerialized]
        private IObjectTreeFlattenerService m_objectTreeFlattenerService;

        public object Value { get; set; }

        public IMetadataLocatorService TransferedMetadata { get; set; }

        public Dictionary<string, Dictionary<string, object>> TransferedData { get; set; }

        public ObjectTransportContainer(IServiceLocatorService ctx, object value, IObjectMappingLocatorService om)
        {
            TransferedMetadata = new MetadataLocatorRegisterService();
            TransferedData = new Dictionary<string, Dictionary<string, object>>();

            // Structs and enums count as ValueType too, so they skip flattening and leave both
            // TransferedMetadata and TransferedData empty.
            if (value is ValueType || value is string || value == null)
            {
                this.Value = value;
            }
            else
            {
                m_objectTreeFlattenerService = ctx.GetRegisteredService<IObjectTreeFlattenerService>();

                if (value is Expression)
                {
                    // The conversion happens before Value is assigned, so Value holds the
                    // serializable form rather than the original expression.
                    value = InterLinq.Expressions.ExpressionConversionHelper.MakeSerializable(value as Expression);
                }

                {
                    this.Value = value;
                    var identifierService = ctx.GetRegisteredService<IObjectIdentifierLocatorService>();
                    var mappingRegister = ctx.GetRegisteredService<IObjectMappingRegisterService>();
                    var strategyService = ctx.GetRegisteredService<ISerializationDataHandlingStrategyService>();

                    IList<IFlattenTreeObjectEntry> objectTree = m_objectTreeFlattenerService.GetFlattenTree(value);

                    foreach (var flattenTreeObjectEntry in objectTree)
                    {
                        var o = flattenTreeObjectEntry.ObjectTreeEntry;
                        this.TransferedMetadata.Add(o, "UniqueIdentifier", identifierService.GetIdentityForObject(o));

                        mappingRegister.AddMapping(identifierService.GetIdentityForObject(o), o);
                        if (o is ISolbenoApplicationObject)
                        {
                            var applicationObject = o as ISolbenoApplicationObject;

                            // Several entries may share an Id, and only the first creates its
                            // dictionary.
                            if (!this.TransferedData.ContainsKey(applicationObject.Id))
                            {
                                this.TransferedData.Add(applicationObject.Id, new Dictionary<string, object>());
                            }

                            foreach (var kvp in strategyService.GetDataToTransferFromObject(o))
                            {
                                // The first value for a key wins. If two objects with Id "A" both
                                // yield "Name", the first object's value is kept.
                                if (!this.TransferedData[applicationObject.Id].ContainsKey(kvp.Key))
                                {
                                    this.TransferedData[applicationObject.Id].Add(kvp.Key, kvp.Value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
