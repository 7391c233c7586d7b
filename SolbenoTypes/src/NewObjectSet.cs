using System;
using System.Collections.Generic;

namespace Solbeno.Types {
    /// <summary>
    /// For binary serialization, every value held in either content list must itself be
    /// serializable.
    /// </summary>
    [Serializable] public class NewObjectSet : BaseChangetSet {
        /// <summary>
        /// The Type of Object which should be Created
        /// </summary>
        public Type type { get; set; }

        /// <summary>
        /// The (Temporary) oid of the new Object
        /// </summary>
        public string oid { get; set; }

        /// <summary>
        /// The Content the new Object should be filled with
        /// </summary>
        public List<KeyValuePair<string, object>> normalcontent { get; set; }

        /// <summary>
        /// The Interlinq Contents the new Object should be filled with
        /// </summary>
        public List<KeyValuePair<string, object>> interlinqcontent { get; set; }

        /// <summary>
        /// Instantiates a new Object Changeset
        /// </summary>
        public NewObjectSet() {
            // Fixes the kind tag so code reading a base reference can tell the record is a
            // creation.
            this.ChangetSetType = EChangetSetType.New;
        }

        /// <summary>
        /// The Description of the Changeset as String
        /// </summary>
        public override string ToString() {
            // A null oid or type prints as empty quotes, since string.Format renders null
            // arguments as empty.
            return string.Format("OID: '{0}', Adding Object of Type '{1}'", this.oid, this.type);
        }

    }

}
