using System.ComponentModel;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    /// <summary>
    /// The snap-in "Obrotro.Common.GroupPolicy", which brings the ObrotroGroupPolicy provider into
    /// a shell (Add-PSSnapin Obrotro.Common.GroupPolicy). Registered with installutil on this
    /// assembly.
    /// </summary>
    [RunInstaller(true)]
    public class SnapIn : PSSnapIn
    {
        public override string Name
        {
            get { return "Obrotro.Common.GroupPolicy"; }
        }

        public override string Vendor
        {
            get { return "Obrotro"; }
        }

        public override string Description
        {
            get { return "Reads and edits group policy settings and filters through the ObrotroGroupPolicy provider."; }
        }
    }
}
