using System;
using Solbeno.Services.Interfaces;
using Velrato.Diagnostics.Interfaces;
using Utils;

namespace Solbeno.ProcessChains.ProcessSteps
{
    /// <summary>
    /// выполняет конвертацию между итемом и itemTransporter
    /// </summary>
    /// <typeparam name="TargetType"></typeparam>
    public class SerializeObject<TargetType> : ProcessStepConverter<object, TargetType>
    {
        /// <summary>
        /// converts to type
        /// </summary>
        /// <param name="toProcess"></param>
        /// <returns></returns>
        protected override TargetType Convert(object toProcess)
        {
            // The cast cannot fail when CanProcess has been checked first, because that check is
            // "is TargetType".
            return (TargetType) toProcess;
        }

        /// <summary>
        /// utilisation condition
        /// </summary>
        /// <param name="toProcess"></param>
        /// <returns></returns>
        public override bool CanProcess(object toProcess)
        {
            // A null input is never processed here, since "is" is false for null.
            return toProcess is TargetType;
        }
    }
}
