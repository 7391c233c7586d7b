/*
 * Registers change tracking for each item of a collection, then passes the collection on
 * unchanged.
 */
using System.Collections;
using Velrato.Diagnostics.Interfaces;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;
using System.Collections.Generic;

namespace Solbeno.ProcessChains.ProcessSteps
{
    public class ChangeTrackingRegisterCollection : ChangeTrackingRegisterBase<IEnumerable>
    {
        protected override IEnumerable OnProcess(IEnumerable toProcess)
        {
            // One list serves the whole collection, so an object shared by several items is
            // handled only once.
            var handledObjects = new List<object>();

            foreach (var item in toProcess)
            {
                if (item is ISolbenoApplicationObject)
                {
                    HandleSolbenoApplicationObject(item as ISolbenoApplicationObject, handledObjects);
                }
                else
                {
                    HandleObject(item, handledObjects);
                }
            }

            return toProcess;
        }
    }
}
