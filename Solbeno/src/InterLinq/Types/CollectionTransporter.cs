/*
 * Wraps a collection for transfer. While it is built, it flattens each item into its object tree,
 * unless the collection is a string. For each non-null object it records a unique identifier in
 * TransferedMetadata, and for expressions it also records a serializable form. Each identity is
 * mapped to its object in the object mapping register, under a lock on that register. For
 * application objects, the data handling strategy supplies key/value data, gathered into
 * TransferedData by object Id. The instance then enumerates like the collection it carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Velrato.Core.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Serialisation;

namespace InterLinq.Types
{
    /// <summary>
    /// Only Values, metadata and data are serialized; the helper services are NonSerialized and are
    /// null after deserialization. It enumerates its Values, so the collection steps of the client
    /// chain process it like the collection it carries.
    /// </summary>
    [Serializable]
    public class CollectionTransporter : IEnumerable
    {
        #region ISerializable

        /// <summary>
        /// Supplies each application object's data to transfer; it is used only inside the
        /// constructor.
        /// </summary>
        [NonSerialized]
        private ISerializationDataHandlingStrategyService m_dataHandlingStrategyService;
        /// <summary>
        /// Turns each item into its flat list of tree entries; it is used only inside the
        /// constructor.
        /// </summary>
        [NonSerialized]
        private IObjectTreeFlattenerService m_objectTreeFlattenerService;
        #endregion ISerializable

        #region PROPERTIES

        /// <summary>
        /// Set once from the constructor argument and serialized with the transporter.
        /// </summary>
        public IEnumerable Values { get; private set; }

        public IMetadataLocatorService TransferedMetadata { get; set; }

        /// <summary>
        /// Keyed by application object Id, then by data key; for each key the first value seen is
        /// kept.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> TransferedData { get; set; }

        #endregion PROPERTIES

        public CollectionTransporter(IServiceLocatorService ctx, IEnumerable values)
        {
            Values = values;
            TransferedMetadata = new MetadataLocatorRegisterService();
            TransferedData = new Dictionary<string, Dictionary<string, object>>();
            m_dataHandlingStrategyService = ctx.GetRegisteredService<ISerializationDataHandlingStrategyService>();
            m_objectTreeFlattenerService = ctx.GetRegisteredService<IObjectTreeFlattenerService>();

            // A string is an IEnumerable of chars, so it is carried as is, with empty metadata and
            // data, rather than flattened character by character.
            if (values is string)
            {
                return;
            }

            try
            {

                IObjectIdentifierLocatorService identifierService = ctx.GetRegisteredService<IObjectIdentifierLocatorService>();
                IObjectMappingRegisterService mappingRegister = ctx.GetRegisteredService<IObjectMappingRegisterService>();
                // The lock is on the register object itself, so other code that locks the same
                // register instance waits until all items are mapped.
                lock (mappingRegister)
                {

                    // A null collection fails here with a NullReferenceException, which the catch
                    // block below reports and rethrows.
                    foreach (var enumerableItem in values)
                    {
                        IList<IFlattenTreeObjectEntry> arrayOfFlatEntries = m_objectTreeFlattenerService.GetFlattenTree(enumerableItem);
                        foreach (var flattreeEntry in arrayOfFlatEntries)
                        {
                            var o = flattreeEntry.ObjectTreeEntry;

                            if (o == null) continue; //root element could be null  

                            //Check for Expressions and 
                            if (o is System.Linq.Expressions.Expression)
                            {
                                // The expression is stored in a serializable form under the key
                                // Expressions, then its spot in the item's tree is replaced by
                                // null, leaving the converted form in metadata to carry it.
                                TransferedMetadata.Add(flattreeEntry.ObjectTreeEntry, "Expressions", InterLinq.Expressions.ExpressionConversionHelper.MakeSerializable(o as System.Linq.Expressions.Expression));
                                flattreeEntry.ReplaceValueOnTreeBy(null);
                            }

                            // o still refers to the original object after its tree entry was
                            // nulled, so expressions get an identifier too. The same identity keys
                            // the mapping register, so the receiving side can map each arrived
                            // object under the identifier used here.
                            TransferedMetadata.Add(o, "UniqueIdentifier", identifierService.GetIdentityForObject(o));
                            mappingRegister.AddMapping(identifierService.GetIdentityForObject(o), o);

                            if (o is ISolbenoApplicationObject)
                            {
                                var applicationObject = o as ISolbenoApplicationObject;

                                // An object met several times in the flattened trees gets one
                                // entry. For example, Id "A" reached from two items keeps the keys
                                // from the first visit, and the second visit only adds keys not
                                // yet present.
                                if (!TransferedData.ContainsKey(applicationObject.Id))
                                {
                                    TransferedData.Add(applicationObject.Id, new Dictionary<string, object>());
                                }

                                foreach (var keyValuePair in m_dataHandlingStrategyService.GetDataToTransferFromObject(o))
                                {
                                    if (!(TransferedData[applicationObject.Id].ContainsKey(keyValuePair.Key)))
                                    {
                                        TransferedData[applicationObject.Id].Add(keyValuePair.Key, keyValuePair.Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Passes false and the message with the stack trace to Check.AssertException, then
                // rethrows with throw; so the caller gets the original exception and stack trace.
                Check.AssertException(false, ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
