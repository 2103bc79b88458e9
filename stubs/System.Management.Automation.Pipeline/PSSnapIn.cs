// Stand-in for Windows PowerShell 5.1's PSSnapIn base class, which PowerShellStandard.Library lacks (PowerShell
// 6 and later have no snap-ins). Compile level: installutil registers a snap-in through its Installer base;
// there is no Windows PowerShell here to load it.
namespace System.Management.Automation
{
    public abstract class PSSnapIn : System.Configuration.Install.Installer
    {
        public abstract string Name { get; }

        public abstract string Vendor { get; }

        public abstract string Description { get; }
    }
}
