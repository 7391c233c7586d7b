using System;
using System.Collections.Generic;
using Velrato.Core.Interfaces;
using Solbeno.Types;

namespace Solbeno.Services.Interfaces
{
    /// <summary>
    /// All pending changes of a client, applied by the server in one go. The answer is the new
    /// versions by object Id (<c>KeyValuePair&lt;string, object&gt;[]</c>).
    /// </summary>
    [Serializable]
    public class SubmitChangesRequest : RequestIfc
    {
        public List<NewObjectSet> ChangesByCreationOfObjects { get; set; }

        public List<DeleteObjectSet> ChangesByDeletionOfObjects { get; set; }

        public List<ChangeSet> GeneralChanges { get; set; }

        public List<ChangeCollectionSet> ChangesOnCollection { get; set; }
    }
}
