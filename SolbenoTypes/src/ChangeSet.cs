using System;

namespace Solbeno.Types {
    /// <summary>
    /// oid, newvalue and version are typed object, so whatever is stored in them must be
    /// serializable.
    /// </summary>
    [Serializable] public class ChangeSet : BaseChangetSet {
        /// <summary>
        /// The Type of the Object which has to be changed
        /// </summary>
        public Type otype { get; set; }

        /// <summary>
        /// The Object Id Of the Object
        /// </summary>
        public object oid { get; set; }

        /// <summary>
        /// The Name of the Field
        /// </summary>
        public string field { get; set; }

        /// <summary>
        /// The New Value of the Field
        /// </summary>
        public object newvalue { get; set; }

        /// <summary>
        /// The Version the Object should have after Executing this Changeset
        /// </summary>
        public object version { get; set; }

        /// <summary>
        /// Instantiates a New Changeset
        /// </summary>
        public ChangeSet() {
            // Fixes the kind tag so readers of a base reference know this is a field change.
            this.ChangetSetType = EChangetSetType.Change;
        }

        /// <summary>
        /// Description of the Changeset as String
        /// </summary>
        public override string ToString() {
            // Type and version are left out, so records differing only in version print the same.
            return string.Format("OID: '{0}', Changing Field '{1}' to '{2}'", this.oid, this.field, this.newvalue);
        }

    }

}
