/*
 * Describes one attribute that is read from a registry value, and writes that description into a
 * document attribute. The constructors fix the phase, the value kind and the name. SaveAttribute
 * then creates three parameters on the attribute's input: the key path, the value name and the
 * value kind. The path is built as an expression, so for a non-server phase the session id is
 * evaluated when the expression runs.
 */
using Microsoft.Win32;
using ScriptingLib;
using Obrotro.GroupPolicy.Utilities;

namespace Obrotro.GroupPolicy.Filters.AttributeTypes
{
    class RegistryAttributeType : IAttribute
    {
        /// <summary>
        /// Defaults the registry value kind to String.
        /// </summary>
        public RegistryAttributeType(Phase phase, string name)
            : this(phase, RegistryValueKind.String, name)
        { }

        /// <summary>
        /// Decides whether SaveAttribute adds the session segment to the key path.
        /// </summary>
        Phase _phase;
        RegistryValueKind _registryType;

        public RegistryAttributeType(Phase phase, RegistryValueKind type, string name)
        {
            this._phase = phase;
            this.AttributeName = name;
            this._registryType = type;
        }

        public string AttributeType { get { return "RegistryAttributeType"; } }

        public string AttributeName { get; private set; }

        public void SaveAttribute(IGPFAttribute attr)
        {
            using (ComDisposer d = new ComDisposer())
            {
                // Every COM object taken here, including the Inputs collection, is added to the
                // disposer so it is released when the using block ends.
                IGPFInput input = d.Add(d.Add(attr.Inputs)[1]);
                IGPFParameter pathParameter = d.Add(input.CreateParameter("path"));
                IGPFParameter valueName = d.Add(input.CreateParameter("valueName"));
                IGPFParameter valueType = d.Add(input.CreateParameter("valueType"));

                Expr.FAString path = Expr.LiteralString(@"Software\\Policies\\Obrotro\\");
                // Outside the server phase the path gets a per-session key, e.g.
                // ...\Obrotro\<session id>\Evidence.
                if (_phase != Phase.Server)
                {
                    path = Expr.Concat(path, Expr.IntToString(Expr.CurrentSession()), "\\\\");
                }
                path = Expr.Concat(path, "Evidence");
                pathParameter.SetExpression(path.Value);
                // The value name is the attribute name, so ClientIPFilter reads "ClientIP".
                valueName.SetStringValue(AttributeName);
                // Stores the numeric RegistryValueKind, e.g. DWord, String or MultiString.
                valueType.SetIntegerValue((int)_registryType);
            }
        }
    }
}
