/*
 * Filters the server and user phases by a uuid, which the base class resolves to and from a name
 * by running the Get-ChbDesktopTag cmdlet with its Name parameter. The registry value it reads is
 * a multi-string, and Expression tests whether the hyphenated uuid text is one of its strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("DesktopTag", typeof(XenDesktopFilterParameters), typeof(Views.DesktopTagFilterEdit), typeof(Views.DesktopTagFilterEdit), "1.0", Phase.Server, Phase.User)]
    public class DesktopTagFilter : XenDesktopFilterBase
    {
        private const string RegistryValue = "DesktopTags";

        private const string Cmdlet = "Get-ChbDesktopTag";
        private const string NameParameter = "Name";

        public DesktopTagFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag, XenDesktopFilterParameters parameters)
            : base(propertyBag, parameters)
        {
        }

        internal DesktopTagFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag)
            : base(propertyBag)
        {
        }

        internal override IEnumerable<AttributeTypes.IAttribute> GetAttributes(Phase phase)
        {
            // The value is declared as a multi-string, the list form that Expression searches for
            // the uuid.
            return new[] { new AttributeTypes.RegistryAttributeType(phase, Microsoft.Win32.RegistryValueKind.MultiString, RegistryValue) };
        }

        public override string Synopsis
        {
            get { return Resources.Strings.DesktopTagSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            var expression = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.IsStringInMultistring(Expr.RegistryValue(RegistryValue), Uuid.ToString("D"), false));
            if (Mode == Mode.Deny)
            {
                expression = Expr.Not(expression);
            }

            return expression.Value;
        }

        public override IFilter Clone()
        {
            // No parameters are passed, so no cmdlet lookup runs and the copied bag supplies the
            // uuid, name and admin settings.
            return new DesktopTagFilter(CopyPropertyBag());
        }

        protected override string CmdletName { get { return Cmdlet; } }
        protected override string CmdletNameParameter { get { return NameParameter; } }

        protected override string UnknownUuidName(Guid uuid)
        {
            return Resources.Strings.DesktopTagUnknown(uuid.ToString(String.Empty));
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static IDictionary<string, Guid> ReadAllTags(string address, string version)
        {
            // Returns every object the cmdlet lists, keyed by name. Two objects with the same name
            // make the dictionary build throw.
            return ReadAllObjects(address, version, Cmdlet, NameParameter);
        }
    }
}
