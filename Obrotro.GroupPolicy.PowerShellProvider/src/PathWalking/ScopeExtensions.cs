/*
 * Resolves and validates provider paths through a collection of Scope objects, naming each scope
 * by mapping its Phase through PathElements.PhaseToElement. The collection-level ResolvePath
 * either visits the root and walks every scope, or filters scopes by the next path element. In
 * that second case it records each matched scope in visitor.VisitedScopes and descends. It then
 * calls visitor.Finished, and a UserBreakException ends the walk quietly. The scope-level
 * ResolvePath descends into filter sets by name, and IsValidPath follows the same descent over a
 * path queue without visiting anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    static class ScopeExtensions
    {
        internal static void ResolvePath(this IEnumerable<Scope> model, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            try
            {
                const string modelPath = "";
                string newPath = parentPath;
                IEnumerable<Scope> candidates = new Scope[0];
                if (path.Count == 0)
                {
                    Utilities.Process(newPath, modelPath, visitor, model, string.Empty);
                    if (visitor.Recurse)
                    {
                        candidates = model;
                        // Every scope receives the shared empty queue, so each one visits itself
                        // and then expands its own filter sets.
                        foreach (var s in model)
                        {
                    	    s.ResolvePath(newPath, path, visitor);
                        }
                    }
                }
                else
                {
                    candidates = Utilities.Filter(path, model.Select(s => new KeyValuePair<string, Scope>(PathElements.PhaseToElement[s.Phase], s)));
                    foreach (Scope s in candidates)
                    {
                        // The key is newPath, which equals parentPath here. When several scopes
                        // match, the last one overwrites the entry.
                        visitor.VisitedScopes[newPath] = s;
                        s.ResolvePath(newPath, path, visitor);
                    }
                }
                // Reached only when the walk completes. A UserBreakException skips it and is
                // swallowed, so a stopped walk ends without error.
                visitor.Finished();
            }
            catch (UserBreakException)
            { }
        }

        public static void ResolvePath(this Scope scope, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            // The refresh runs only for writable walks, before the filter sets are read.
            if (!visitor.ReadOnly)
                scope.Refresh(false);

            string pathElement = PathElements.PhaseToElement[scope.Phase];
            string newPath = System.IO.Path.Combine(parentPath, pathElement);
            if (path.Count == 0)
            {
                Utilities.Process(parentPath, pathElement, visitor, scope, pathElement);
                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }

            // Filter sets are matched by Name against the next path element.
            foreach (var fs in Utilities.Filter(path, scope.FilterSets.Select(fs => new KeyValuePair<string, FilterSet>(fs.Name, fs))))
                fs.ResolvePath(newPath, path, visitor);
        }

        /// <summary>
        /// The first element must map to a Phase. An unknown element raises KeyNotFoundException,
        /// which gives false, and a phase with no scope also gives false. An empty path is valid.
        /// </summary>
        public static bool IsValidPath(this IEnumerable<Scope> model, Queue<string> path)
        {
            if (path.Count == 0)
                return true;
            try
            {
                Phase toFind = PathElements.ElementToPhase[path.Dequeue()];

                Scope result = model.SingleOrDefault(s => s.Phase == toFind);
                return result != null && result.IsValidPath(path);
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
        }

        public static bool IsValidPath(this Scope scope, Queue<string> path)
        {
            // With at most one element left, the path is accepted without looking at it.
            if (path.Count <= 1)
                return true;
            // Drops the filter-set element; the remaining elements are validated against
            // FilterSets[0].
            path.Dequeue();
            return scope.FilterSets[0].IsValidPath(path);
        }

        public static Phase PhaseOf(string path)
        {
            // Index 1 is the segment directly after the first one in the split path, and it must
            // be a known phase element.
            var split = DriveInfo.SplitPath(path);
            return PathElements.ElementToPhase[split[1]];
        }
    }
}
