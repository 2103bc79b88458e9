using System.IO;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// Contains information from the set path command that is then passed to each copy handler as it does its thing
    /// </summary>
    class CopyContext
    {
        public CopyContext(Provider provider, ModelVisitor visitor, string source, string dest, bool move)
        {
            this.Provider = provider;
            this.Visitor = visitor;
            this.SourcePath = source;
            this.DestinationPath = dest;
            this.Move = move;
            // Only the last path segment becomes the pattern, so "Scope\Set*" matches children
            // named "Set..." under the source parent; matching ignores case.
            this.Pattern = new WildcardPattern(Path.GetFileName(source), WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
        }

        public Provider Provider { get; private set; }
        public ModelVisitor Visitor { get; private set; }
        public string SourcePath { get; private set; }
        public string DestinationPath { get; private set; }
        public WildcardPattern Pattern { get; private set; }
        public bool Move { get; private set; }
    }
}
