/*
 * Resolves the Filters part of a filter-set path, which has three levels: the Filters container,
 * one FilterType per available filter kind, and the filter nodes of that kind, named by their
 * filter's Name. The container and each filter kind report themselves when the path runs out and,
 * with Recurse, go on with "*". Filter nodes are leaves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.Filters;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    internal static class FilterExtensions
    {
        public static void ResolvePath(this DataModel.FilterCollection filters, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            string pseudo = "Filters";
            string itemPath = Path.Combine(parentPath, pseudo);
            // Builds one FilterType per entry in AvailableFilters. Each type finds its own nodes
            // in the collection on demand.
            var items = from a in filters.AvailableFilters
                        select new FilterType(a, filters);

            if (path.Count == 0)
            {
                Utilities.Process(parentPath, pseudo, visitor, filters, pseudo);
                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }

            var remaining = Utilities.Filter(path, from f in items select new KeyValuePair<string, FilterType>(f.Name, f));
            foreach (FilterType f in remaining)
                f.ResolvePath(itemPath, path, visitor);
        }

        public static void ResolvePath(this FilterType filterType, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            string name = filterType.Name;
            string itemPath = Path.Combine(parentPath, name);
            
            if (path.Count == 0)
            {
                Utilities.Process(parentPath, name, visitor, filterType, filterType);
                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }

            var items = from f in filterType.Nodes select new KeyValuePair<string, FilterNode>(f.Filter.Name, f);
            var remaining = Utilities.Filter(path, items);
            foreach (var f in remaining)
                f.ResolvePath(itemPath, path, visitor);
        }

        public static void ResolvePath(this FilterNode node, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            string name = node.Filter.Name;
            
            switch (path.Count)
            {
                case 0:
                    // When the path is used up, the node is reported with its filter as the
                    // handler's input.
                    Utilities.Process(parentPath, name, visitor, node, node.Filter);
                    break;

                // One segment left beyond a node is accepted without reporting anything. More than
                // one is an error.
                case 1:
                    break;

                default:
                    // Cannot descend explicitly into filter nodes.
                    throw new DirectoryNotFoundException();
            }
        }
    }

    /// <summary>
    /// A filter kind within a collection, grouping the nodes whose Attribute equals its own,
    /// compared with ==. Count enumerates the collection each time it is read.
    /// </summary>
    public class FilterType
    {
        internal FilterType(FilterAttribute attr, DataModel.FilterCollection parent)
        {
            Attribute = attr;
            ParentCollection = parent;
        }

        public string Name { get { return Attribute.Name; } }
        public int Count { get { return this.Nodes.Count(); } }

        internal IEnumerable<FilterNode> Nodes { get { return from n in ParentCollection where n.Attribute == Attribute select n; } }
        internal FilterAttribute Attribute { get; private set; }
        internal DataModel.FilterCollection ParentCollection { get; private set; }
    }
}
