// Stand-in for Windows PowerShell 5.1's System.Management.Automation pieces that PowerShellStandard.Library
// lacks: RunspaceInvoke, Runspaces.Pipeline and Runspace.CreatePipeline(). Compile level only: there is no
// PowerShell runtime on this machine, so creating a pipeline fails the way a missing engine would.
using System;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class RunspaceInvoke : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public abstract class Pipeline
    {
        public abstract CommandCollection Commands { get; }

        public abstract PipelineReader<object> Error { get; }

        public abstract Collection<PSObject> Invoke();
    }

    public abstract class PipelineReader<T>
    {
        public abstract int Count { get; }

        public abstract T Read();
    }

    public static class RunspacePipelineExtensions
    {
        public static Pipeline CreatePipeline(this Runspace runspace)
        {
            throw new PlatformNotSupportedException("Windows PowerShell is not available: no pipeline can be created.");
        }
    }
}
