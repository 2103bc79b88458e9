/*
 * Describes an attribute that names an environment variable; FilterBase.CreateAttributes looks up
 * its object type by the AttributeType string and then calls SaveAttribute to write the variable
 * name into a parameter.
 */
using ScriptingLib;
using Obrotro.GroupPolicy.Utilities;

namespace Obrotro.GroupPolicy.Filters.AttributeTypes
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    class EnvironmentVariableAttributeType : IAttribute
    {
        public EnvironmentVariableAttributeType(string attributeName)
        {
            AttributeName = attributeName;
        }

        /// <summary>
        /// This string is the key that CreateAttributes uses to find the matching object type, so
        /// it must match that dictionary's entry.
        /// </summary>
        public string AttributeType { get { return "EnvironmentVariableAttributeType"; } }

        public string AttributeName { get; private set; }

        public void SaveAttribute(IGPFAttribute attr)
        {
            // The disposer releases each COM object registered with Add when the block ends: the
            // inputs collection, the selected input and the new parameter.
            using (ComDisposer d = new ComDisposer())
            {
                IGPFInput input = d.Add(d.Add(attr.Inputs)[1]);
                IGPFParameter parameter = d.Add(input.CreateParameter("name"));
                // Stores the variable name in the parameter called "name" on the input at index 1.
                parameter.SetStringValue(this.AttributeName);
            }
        }
    }
}
