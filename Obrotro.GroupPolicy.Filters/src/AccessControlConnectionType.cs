using System;
using System.Management.Automation;
using Obrotro.GroupPolicy.Filters.Resources;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// AccessControlConnectionType enum use in AccessControlFilter
    /// Attribute and AccessControlFilter class must be the same.
    /// </summary>
    public enum AccessControlConnectionType
    {
        /// <summary>
        /// These explicit values must match the attribute values used by the filter; renumbering
        /// would change stored filters.
        /// </summary>
        WithAccessGateway = 0,
        WithoutAccessGateway = 1,
    }    
}
