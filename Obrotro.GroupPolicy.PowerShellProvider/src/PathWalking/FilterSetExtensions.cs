/*
 * Resolves paths inside a filter set. Its children are the pseudo-containers Settings and, unless
 * the set is unfiltered, Filters. ResolvePath walks into the matching containers. IsValidPath
 * checks a path's shape without walking it, and it consumes segments from the queue it is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrotro.GroupPolicy.DataModel;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    internal static class FilterSetExtensions
    {
        public static void ResolvePath(this FilterSet filterSet, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            string name = filterSet.Name;
            string itemPath = Path.Combine(parentPath, name);

            if (path.Count == 0)
            {
                Utilities.Process(parentPath, name, visitor, filterSet, filterSet);
                // Recursion walks Settings before Filters and passes on the still-empty path, so
                // each container reports itself and recurses on its own.
                if (visitor.Recurse)
                {
                    filterSet.SettingRootNode().ResolvePath(itemPath, path, visitor);
                    if (!filterSet.IsUnfiltered)
                        filterSet.Filters.ResolvePath(itemPath, path, visitor);
                }
            }
            else
            {
                // An unfiltered set has no Filters child, so that name is never offered for
                // matching.
                string[] pseudos = filterSet.IsUnfiltered ? new[] { "Settings" } : new[] { "Filters", "Settings" };
                var items = from d in pseudos
                            select new KeyValuePair<string, string>(d, d);
                var remaining = Utilities.Filter(path, items);

                foreach (string s in remaining)
                    switch (s)
                    {
                        case "Filters":
                            filterSet.Filters.ResolvePath(itemPath, path, visitor);
                            break;
                        case "Settings":
                            filterSet.SettingRootNode().ResolvePath(itemPath, path, visitor);
                            break;
                    }
            }
        }

        public static bool IsValidPath(this FilterSet filterSet, Queue<string> path)
        {
            if (path.Count == 0)
                return true;

            // The first segment is removed here, so the settings check sees only the segments that
            // follow it.
            string container = path.Dequeue();

            if ("Filters".Equals(container, System.StringComparison.CurrentCultureIgnoreCase))
                return path.Count <= 1; // Filters array, or a single filter node

            else if ("Settings".Equals(container, System.StringComparison.CurrentCultureIgnoreCase))
                return filterSet.SettingRootNode().IsValidPath(path);
            
            else
                return false; // Unknown child, invalid path.
        }
    }
}
