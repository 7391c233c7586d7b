/*
 * A process step for single-object results. It hands the transported value to the base class's
 * tracking helpers according to its kind and returns the same container, so later steps see it
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Solbeno.Services.Interfaces;
using Solbeno.Serialisation;

namespace Solbeno.ProcessChains.ProcessSteps
{
    /// <summary>
    /// Registers change tracking for a single transported result and passes the container through
    /// unchanged.
    /// </summary>
    public class ChangeTrackingRegisterObject : ChangeTrackingRegisterBase<ObjectTransportContainer>
    {
        protected override ObjectTransportContainer OnProcess(ObjectTransportContainer toProcess)
        {
            var handledObjects = new List<object>();

            // Application objects are tested first, so a struct implementing
            // ISolbenoApplicationObject is still handled. Other value types, strings and null are
            // not handled at all.
            if (toProcess.Value is ISolbenoApplicationObject)
            {
                HandleSolbenoApplicationObject(toProcess.Value as ISolbenoApplicationObject, handledObjects);
            }
            else if (!(toProcess.Value is ValueType || toProcess.Value is string) && toProcess.Value != null)
            {
                HandleObject(toProcess.Value, handledObjects);
            }

            return toProcess;
        }
    }
}
