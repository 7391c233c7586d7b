/*
 * Holds one target type for deserialization; the property, SetTargetType and GetTargetType all
 * read or write the same value, which is null until first set and afterwards the last one written.
 */
using System;
using Velrato.Services.Interfaces;
using Solbeno.Core.Services.Interfaces;
using Solbeno.Types;

namespace Solbeno.Client.Services.Impl
{
    public class DeserializationTargetTypeService :
  Service, IDeserializationSetTargetTypeService, IDeserializationGetTargetTypeService
    {

        #region IDeserializationSetTypeService Members
        public System.Type TargetType { get; set; }

        public System.Type GetTargetType()
        {
            return this.TargetType;
        }

        public void SetTargetType(System.Type targetType)
        {
            this.TargetType = targetType;
        }
        #endregion
    }
}
