using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// Maps each extension assembly to the string table its own code reads: its
    /// Properties.Resources when it has one, else its Strings, else its first string resources
    /// (WPF's compiled ".g.resources" hold no strings). Lookups ignore case, as the report tokens
    /// and the schema names do not always match the resource keys' case.
    /// </summary>
    internal class ExtensionResources : ReadOnlyDictionary<Assembly, ResourceManager>, IExtensionResources
    {
        private const string Suffix = ".resources";

        internal ExtensionResources(ExtensionAssemblies assemblies)
            : base(Load(assemblies))
        {
        }

        private static Dictionary<Assembly, ResourceManager> Load(IEnumerable<Assembly> assemblies)
        {
            var rtn = new Dictionary<Assembly, ResourceManager>();
            foreach (Assembly asm in assemblies)
            {
                string name = asm.GetManifestResourceNames()
                    .Where(r => r.EndsWith(Suffix, StringComparison.Ordinal) && !r.EndsWith(".g" + Suffix, StringComparison.Ordinal))
                    .OrderBy(r => r.EndsWith(".Properties.Resources" + Suffix, StringComparison.Ordinal) ? 0 : r.EndsWith(".Strings" + Suffix, StringComparison.Ordinal) ? 1 : 2)
                    .FirstOrDefault();
                if (name != null)
                {
                    rtn[asm] = new ResourceManager(name.Substring(0, name.Length - Suffix.Length), asm) { IgnoreCase = true };
                }
            }
            return rtn;
        }
    }
}
