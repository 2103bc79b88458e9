using System.Collections.Generic;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// The object types of the framework's own schemas (namespace Obrotro.Policy.Templates): the
    /// evidence attribute types the filters create, by name.
    /// </summary>
    internal class AttributeTypes : ReadOnlyDictionary<string, IGPFObjectType>
    {
        internal const string FrameworkNamespace = "Obrotro.Policy.Templates";

        internal AttributeTypes(IGPFSchema[] schemas)
            : base(Select(schemas, true, t => t.Name))
        {
        }

        /// <summary>
        /// The object types of the schemas in, or not in, the framework's namespace; a later
        /// schema's type replaces an earlier one of the same key. The types are kept for the
        /// container's life, so they are not handed to a ComDisposer.
        /// </summary>
        internal static Dictionary<string, IGPFObjectType> Select(IGPFSchema[] schemas, bool framework, System.Func<IGPFObjectType, string> key)
        {
            var rtn = new Dictionary<string, IGPFObjectType>();
            foreach (IGPFSchema schema in schemas)
            {
                if ((schema.Namespace == FrameworkNamespace) == framework)
                {
                    foreach (IGPFObjectType type in schema.ObjectTypes)
                    {
                        rtn[key(type)] = type;
                    }
                }
            }
            return rtn;
        }
    }

    /// <summary>
    /// The object types of the extensions' schemas (settings and their enumerations), by
    /// namespace-qualified name.
    /// </summary>
    internal class AdministratorSettingTypes : ReadOnlyDictionary<string, IGPFObjectType>
    {
        internal AdministratorSettingTypes(IGPFSchema[] schemas)
            : base(AttributeTypes.Select(schemas, false, t => t.Namespace + "." + t.Name))
        {
        }
    }
}
