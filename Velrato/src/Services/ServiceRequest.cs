using System;

namespace Velrato.Services
{
    /// <summary>
    /// Attribute to indicate a service reference that must be auto-injected at service initialization time
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ServiceRequest : Attribute
    {
        /// <summary>
        /// Indicates if the requested service is optional
        /// </summary>
        public bool IsOptional { get; set; }
    }
}
