using System;
using Velrato.Core.Interfaces;
using InterLinq.Expressions;

namespace InterLinq.Velrato
{
    /// <summary>
    /// Asks the server to run a query given in its serializable form.
    /// </summary>
    [Serializable]
    public class ExecuteLinqQueryRequest : RequestIfc
    {
        public SerializableExpression Expression { get; set; }
    }
}
