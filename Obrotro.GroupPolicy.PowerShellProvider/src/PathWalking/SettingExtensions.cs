/*
 * Resolves and validates paths through a tree of SettingNode objects, then into the properties of
 * the setting object a leaf holds. A group node (Setting null) exposes its children by Name. A
 * leaf switches to ResolveSettingItem, which reflects over reference-type properties and passes
 * each non-null value to Utilities.ResolveUnknownObject. That call can route lists and
 * dictionaries elsewhere and comes back here for any other object. As in the other walkers, an
 * empty path queue means the current node is visited and, if the visitor recurses, "*" is enqueued
 * to expand every child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    static class SettingExtensions
    {
        public static void ResolvePath(this SettingNode setting, string parentPath, Queue<string> path, ModelVisitor visitor)
        {
            // A node without a name appears as "Settings".
            string pathElement = string.IsNullOrEmpty(setting.Name) ? "Settings" : setting.Name;
            string newPath = System.IO.Path.Combine(parentPath, pathElement);
            if (path.Count == 0)
            {
                // The external form is the setting object, or the path element text for a group
                // node.
                Utilities.Process<SettingNode, object>(parentPath, pathElement, visitor, setting, setting.Setting ?? pathElement);
                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }

            if (setting.Setting == null)
            {
                // Group children get an empty sort key, so they come first in their original
                // order, followed by leaves sorted by name.
                foreach (var child in Utilities.Filter(path, setting.Children.OrderBy(s => s.Setting == null ? string.Empty : s.Name).Select(s => new KeyValuePair<string, SettingNode>(s.Name, s))))
                    child.ResolvePath(newPath, path, visitor);
            }
            else
            {
                // Passing the node's own parent and name makes ResolveSettingItem build the same
                // path. The queue is never empty here, so it filters properties instead of
                // visiting the node again.
                ResolveSettingItem(setting.Setting, Utilities.CreateNamedObject(setting, pathElement), parentPath, pathElement, path, visitor);
            }
        }

        public static void ResolveSettingItem(object setting, object external, string parentPath, string name, Queue<string> path, ModelVisitor visitor)
        {
            string newPath = System.IO.Path.Combine(parentPath, name);
            if (path.Count == 0)
            {
                Utilities.Process(parentPath, name, visitor, external, external);
                // Null values, strings and value types have no child nodes, so recursion stops there.
                if (!visitor.Recurse || setting == null || setting.GetType().IsValueType || setting.GetType() == typeof(string))
                    return;
                path.Enqueue("*");
            }

            // Property names are matched case-insensitively by Filter against the next path
            // element.
            foreach (PropertyInfo info in Utilities.Filter(path, setting.GetType().GetProperties().Where(prop => !Utilities.IsIgnoredType(prop.PropertyType)).Select(prop => new KeyValuePair<string, PropertyInfo>(prop.Name, prop)))) // Only enumerate what could be a node.
            {
                object child = info.GetValue(setting, null);
                // A null property produces no node, even when its name was given exactly.
                if (child != null)
                    Utilities.ResolveUnknownObject(child, Utilities.CreateNamedObject(child, info.Name), newPath, info.Name, path, visitor);
            }
        }

        /// <summary>
        /// Any path remaining under a leaf is accepted without being checked. Group children are
        /// matched by name, ignoring case in the current culture.
        /// </summary>
        public static bool IsValidPath(this SettingNode node, Queue<string> path)
        {
            if (path.Count == 0 || node.Setting != null)
                return true;
            string child = path.Dequeue();
            var toResume = node.Children.SingleOrDefault(s => s.Name.Equals(child, StringComparison.CurrentCultureIgnoreCase));
            return toResume != null && toResume.IsValidPath(path);
        }
    }
}
