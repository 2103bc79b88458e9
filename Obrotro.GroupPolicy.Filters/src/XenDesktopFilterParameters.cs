using System;
using System.Management.Automation;
using Obrotro.GroupPolicy.Filters.Resources;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Default Parameters for Cmdlets that contain a From
    /// </summary>
    public class XenDesktopFilterParameters 
    {
        /// <summary>
        /// FilterValue takes position 10; Uuid is given by name only, so only one of them is
        /// given by position.
        /// </summary>
        [Parameter(Mandatory = false, Position = 10)]
        [FilterValueParameter]
        public string FilterValue { get; set; }

        /// <summary>
        /// Uuid can be bound by property name from pipeline input.
        /// </summary>
        [Parameter(Mandatory = false, ValueFromPipelineByPropertyName = true)]
        public Guid Uuid { get; set; }

        /// <summary>
        /// Positions 11 and 12 follow position 10.
        /// </summary>
        [Parameter(Mandatory = false, Position = 11)]
        public string AdminAddress { get; set; }

        [Parameter(Mandatory = false, Position = 12)]
        public string AdminVersion { get; set; }
    }
}
