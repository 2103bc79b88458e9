using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Parameters of filters whose value is one optional string; when it is left out, Validate
    /// takes the filter's Name.
    /// </summary>
    public class OptionalStringParameters
    {
        [FilterValueParameter]
        [Parameter(Mandatory = false, Position = 10)]
        public string FilterValue { get; set; }
    }
}
