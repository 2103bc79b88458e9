/*
 * Holds the cmdlet parameters for the access control filter: a no-gateway switch plus positional
 * farm and condition patterns, each with a short alias.
 */
using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    public class AccessControlParameters
    {
        [Parameter]
        public SwitchParameter WithoutAccessGateway { get; set; }

        [Parameter(Position = 10)]
        [Alias("farm")]
        public string AccessGatewayFarm { get; set; }

        [Parameter(Position = 11)]
        [Alias("condition")]
        public string AccessCondition { get; set; }
    }
}
