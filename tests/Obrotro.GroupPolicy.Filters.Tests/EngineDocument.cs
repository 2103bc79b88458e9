using System.Collections.Generic;
using System.IO;
using System.Text;
using Obrotro.GroupPolicy.Utilities;
using ScriptingLib;

namespace Obrotro.GroupPolicy.Filters.Tests
{
    /// <summary>
    /// A policy document of the engine (stand-in) with the two evidence attribute types loaded
    /// from a schema, as the data model hands them to CreateAttributes.
    /// </summary>
    internal sealed class EngineDocument
    {
        public EngineDocument()
        {
            IGPF gpf = new GPF();
            var schema = "<Schema Namespace='Obrotro.Policy.Templates'><ObjectType Name='RegistryAttributeType'/>" +
                         "<ObjectType Name='EnvironmentVariableAttributeType'/></Schema>";
            AttributeTypes = new Dictionary<string, IGPFObjectType>();
            using (var com = new ComDisposer())
            {
                foreach (IGPFSchema s in com.Unwrap<IGPFSchema>(gpf.LoadSchemas(new object[] { new ComStream(new MemoryStream(Encoding.UTF8.GetBytes(schema))) })))
                {
                    foreach (IGPFObjectType type in com.Unwrap<IGPFObjectType>(s.ObjectTypes))
                    {
                        AttributeTypes[type.Name] = type;
                    }
                }
            }
            Document = gpf.CreateDocument(GPFDocumentTarget.DocumentTargetAppliedPolicy);
        }

        public IDictionary<string, IGPFObjectType> AttributeTypes { get; private set; }

        public IGPFDocument Document { get; private set; }

        public void Add(IFilter filter, Phase phase)
        {
            filter.CreateAttributes(AttributeTypes, phase, Document);
        }

        /// <summary>
        /// The attribute's registry parameters as "path | valueName | valueType".
        /// </summary>
        public string Registry(string name)
        {
            IGPFAttribute attribute = Document.Attributes[name];
            IGPFInput input = attribute.Inputs[1];
            return Value(input, "path") + " | " + Value(input, "valueName") + " | " + Value(input, "valueType");
        }

        private static string Value(IGPFInput input, string name)
        {
            var parameter = (GPFParameter)input.Parameters[name];
            return parameter.Kind + ":" + parameter.Value;
        }
    }
}
