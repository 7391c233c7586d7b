using System;

namespace Solbeno.Types {
    /// <summary>
    /// Binary serialization of a derived record fails unless this base class is also marked
    /// serializable.
    /// </summary>
    [Serializable]
    public abstract class BaseChangetSet {
        /// <summary>
        /// The Type of Changeset this Represents
        /// </summary>
        public EChangetSetType ChangetSetType { get; set; }

    }

    /// <summary>
    /// Members take the implicit values 0 to 3 in order, so reordering them changes what stored
    /// records mean.
    /// </summary>
    public enum EChangetSetType {
        New,
        Delete,
        Change,
        ChangeCollection
    }
}
