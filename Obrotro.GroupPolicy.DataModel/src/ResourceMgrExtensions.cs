/*
 * Looks up strings across a sequence of resource managers and takes the first non-null hit in
 * sequence order. Keyed lookups try the type's full name, then its short name, then a default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace Obrotro.GroupPolicy.DataModel
{
    internal static class ResourceMgrExtensions
    {
        public static string GetString(this IEnumerable<ResourceManager> mgrs, Type prefix, string key)
        {
            // With no default given, a missing key returns the full-name key itself: type A.B with
            // key X gives "A.B_X".
            return mgrs.GetString(prefix, key, prefix.FullName + "_" + key);
        }

        public static string GetString(this IEnumerable<ResourceManager> mgrs, Type prefix, string key, string defaultValue)
        {
            string fullname = prefix.FullName + "_" + key;
            string rtn = mgrs.GetString(fullname);
            if (rtn != null)
            {
                return rtn;
            }

            // This is tried only when the namespace-qualified key is absent, for example "B_X" for
            // type A.B.
            string name = prefix.Name + "_" + key;
            rtn = mgrs.GetString(name);
            if (rtn != null)
            {
                return rtn;
            }

            return defaultValue;
        }

        public static string GetCategory(this IEnumerable<ResourceManager> mgrs, string category)
        {
            string key = "Category_" + category;

            string rtn = mgrs.GetString(key);

            // A missing category returns the key itself, such as "Category_Name" for category
            // Name.
            return rtn ?? key;
        }

        public static string GetString(this IEnumerable<ResourceManager> mgrs, string name)
        {
            // Stops at the first manager returning non-null; an empty sequence or no match gives
            // null.
            return (from pair in (from m in mgrs select new {mgr = m, value = m.GetString(name)}) where pair.value != null select pair.value).FirstOrDefault();
        }
    }
}
