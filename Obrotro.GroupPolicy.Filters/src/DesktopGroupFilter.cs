/*
 * Filters the server and user phases by a uuid, which the base class resolves to and from a
 * display name by running the Get-ChbDesktopType cmdlet with its DisplayName parameter. Expression
 * requires the "DesktopGroup" registry value to exist and to equal the uuid written as text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("DesktopGroup", typeof(XenDesktopFilterParameters), typeof(Views.DesktopGroupFilterEdit), typeof(Views.DesktopGroupFilterEdit), "1.0", Phase.Server, Phase.User)]
    public class DesktopGroupFilter : XenDesktopFilterBase
    {
        private const string RegistryValue = "DesktopGroup";

        private const string Cmdlet = "Get-ChbDesktopType";
        private const string NameParameter = "DisplayName";

        public DesktopGroupFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag, XenDesktopFilterParameters parameters)
            : base(propertyBag, parameters)
        {
        }

        internal DesktopGroupFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag)
            : base(propertyBag)
        {
        }

        internal override IEnumerable<AttributeTypes.IAttribute> GetAttributes(Phase phase)
        {
            return new[] { new AttributeTypes.RegistryAttributeType(phase, RegistryValue) };
        }

        public override string Synopsis
        {
            get { return Resources.Strings.DesktopGroupSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            // The uuid is formatted with "D": lowercase hex in hyphenated groups, without braces.
            // The registry text has to use that same form for the equality to hold.
            var expression = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.Equal(Uuid.ToString("D"), Expr.RegistryValue(RegistryValue)));
            if (Mode == Mode.Deny)
            {
                expression = Expr.Not(expression);
            }

            return expression.Value;
        }

        public override IFilter Clone()
        {
            // The internal constructor takes no parameters, so cloning copies the stored uuid,
            // name and admin settings without any cmdlet lookup.
            return new DesktopGroupFilter(CopyPropertyBag());
        }

        protected override string CmdletName { get { return Cmdlet; } }
        protected override string CmdletNameParameter { get { return NameParameter; } }

        protected override string UnknownUuidName(Guid uuid)
        {
            return Resources.Strings.DesktopGroupUnknown(uuid.ToString(String.Empty));
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static IDictionary<string, Guid> ReadAllGroups(string address, string version)
        {
            // Returns every object the cmdlet lists, keyed by display name. Two objects with the
            // same display name make the dictionary build throw.
            return ReadAllObjects(address, version, Cmdlet, NameParameter);
        }
    }
}
