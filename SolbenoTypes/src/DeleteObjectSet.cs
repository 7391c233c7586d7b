using System;

namespace Solbeno.Types {
    [Serializable] public class DeleteObjectSet : BaseChangetSet {
        /// <summary>
        /// The Type of Object which should be deleted
        /// </summary>
        public Type type { get; set; }

        /// <summary>
        /// The Object Id of the Object
        /// </summary>
        public string oid { get; set; }

        /// <summary>
        /// Instantiates a new Changeset
        /// </summary>
        public DeleteObjectSet() {
            // Fixes the kind tag so readers of a base reference know this is a deletion.
            this.ChangetSetType = EChangetSetType.Delete;
        }

        /// <summary>
        /// Description of the Changeset as String
        /// </summary>
        public override string ToString() {
            // A null oid or type prints as empty quotes, since string.Format renders null
            // arguments as empty.
            return string.Format("OID: '{0}', Deleting Object of Type '{1}'", this.oid, this.type);
        }

    }

}
