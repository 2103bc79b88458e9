/*
 * Holds the inputs for a planning-mode RSoP calculation. RsopEngine.CreatePlanningRsop turns the
 * boolean switches into RsopCreateSessionFlags and passes the identities, SOM paths, group and
 * filter arrays and site to the WMI RsopCreateSession method. A null ComputerIdentity or
 * UserIdentity is sent as null. When DomainControllerName is null, no planning session is created,
 * the session fields go unused, and UserIdentity instead supplies filter evidence for a
 * calculation made from private GPO streams.
 */
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.GroupPolicy.DataModel.ResultantSetOfPolicy
{
    public class RsopContext
    {
        public RsopFormat Format { get; set; }

        public string DomainControllerName { get; set; }

        public IdentityReference ComputerIdentity { get; set; }

        public string ComputerSom { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ComputerSecurityGroups { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ComputerGpoFilters { get; set; }

        public IdentityReference UserIdentity { get; set; }

        public string UserSom { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] UserSecurityGroups { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] UserGpoFilters { get; set; }

        public string Site { get; set; }

        public bool NoGpoFilter { get; set; }

        public bool NoCseInvoke { get; set; }

        public bool AssumeSlowLink { get; set; }

        public bool LoopbackMerge { get; set; }

        public bool LoopbackReplace { get; set; }

        public bool AssumeUserWqlFilterTrue { get; set; }

        public bool AssumeComputerWqlFilterTrue { get; set; }
    }
}
