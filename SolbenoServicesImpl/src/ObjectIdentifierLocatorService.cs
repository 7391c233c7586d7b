using System;
using System.Runtime.CompilerServices;
using Velrato.Services.Interfaces;
using Solbeno.Services.Interfaces;
using Utils;

namespace Solbeno.Services.Impl
{
    /// <summary>
    /// An identifiable object's identity is its Id; any other object gets a GUID that stays the
    /// same for it as long as it lives.
    /// </summary>
    public class ObjectIdentifierLocatorService : Service, IObjectIdentifierLocatorService
    {
        private readonly ConditionalWeakTable<object, string> m_generatedIdentities = new ConditionalWeakTable<object, string>();

        public string GetIdentityForObject(object obj)
        {
            if (obj is IIdentifiable)
            {
                return (obj as IIdentifiable).Id;
            }
            return m_generatedIdentities.GetValue(obj, o => Guid.NewGuid().ToString());
        }
    }
}
