using System;

namespace Solbeno.Types {
    /// <summary>
    /// indexToOperateOn is an int, so when it is not set it stays 0 rather than being absent.
    /// </summary>
    [Serializable] public class ChangeCollectionSet : BaseChangetSet {
        /// <summary>
        /// The Object Id of the Object where the Collection is deposed
        /// </summary>
        public object oidOfCollectionObject { get; set; }

        /// <summary>
        /// The Name of the Field containing the Collection
        /// </summary>
        public string fieldContainingCollection { get; set; }

        /// <summary>
        /// Is only used when a specific index should get manipulated
        /// </summary>
        public int indexToOperateOn { get; set; }

        /// <summary>
        /// The Operation which should get executed on the Collection
        /// </summary>
        public ECollectionChangeOperation operation { get; set; }

        /// <summary>
        /// The New Value of a Element in the Collection.
        /// Is not always needed, depends on the Operation.
        /// </summary>
        public object newvalue { get; set; }

        /// <summary>
        /// Instantiates a New Changeset
        /// </summary>
        public ChangeCollectionSet() {
            // Fixes the kind tag so readers of a base reference know this is a collection edit.
            this.ChangetSetType = EChangetSetType.ChangeCollection;
        }

        /// <summary>
        /// Description of the Changeset as String
        /// </summary>
        public override string ToString() {
            // Index and NewValue are always printed, so operations that ignore them still show 0
            // and empty.
            return string.Format("OID: '{0}', Collection '{1}' changed. Operation '{2}', Index '{3}', NewValue '{4}'",
                this.oidOfCollectionObject,
                this.fieldContainingCollection,
                this.operation,
                this.indexToOperateOn,
                this.newvalue);
        }

    }

    /// <summary>
    /// Members take the implicit values 0 to 4 in order, so reordering them changes what stored
    /// records mean.
    /// </summary>
    public enum ECollectionChangeOperation {
        Set,
        Insert,
        InsertAt,
        Remove,
        RemoveAt
    }

}
