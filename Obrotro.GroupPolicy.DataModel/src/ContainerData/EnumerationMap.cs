using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Resources;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// The display names of the extensions' enumerations, one table per schema enumeration (keyed
    /// by its object type name): each value of the enum class that the type names (ExternalName)
    /// maps to the resource "&lt;type name&gt;_&lt;value&gt;", or to its own name when there is none.
    /// </summary>
    internal class EnumerationMap : Dictionary<string, IDictionary>
    {
        private readonly Dictionary<Type, IDictionary> _byType = new Dictionary<Type, IDictionary>();

        internal EnumerationMap(IExtensionTypes types, IGPFSchema[] schemas, IExtensionResources resources)
        {
            Type[] enums = types.Where(t => t.IsEnum).ToArray();
            foreach (IGPFObjectType objectType in new AdministratorSettingTypes(schemas).Values)
            {
                string name = objectType.Namespace + "." + objectType.ExternalName();
                Type enumType = enums.FirstOrDefault(t => t.FullName == name);
                if (enumType == null)
                {
                    continue;
                }

                ResourceManager mgr;
                resources.TryGetValue(enumType.Assembly, out mgr);
                var table = new OrderedDictionary();
                foreach (object value in Enum.GetValues(enumType))
                {
                    table[value] = (mgr == null ? null : mgr.GetString(objectType.Name + "_" + value)) ?? value.ToString();
                }
                this[objectType.Name] = table;
                _byType[enumType] = table;
            }
        }

        /// <summary>
        /// The table of an enum class, or null when no schema enumeration names it.
        /// </summary>
        internal IDictionary TableOf(Type enumType)
        {
            IDictionary table;
            _byType.TryGetValue(enumType, out table);
            return table;
        }
    }
}
