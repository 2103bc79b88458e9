using System;
using System.Collections.Generic;
using Obrotro.GroupPolicy.Filters.AttributeTypes;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Microsoft.Win32;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Filters on the worker groups of the server, read as a multi-string registry value; the
    /// filter's value names one group.
    /// </summary>
    [Filter("WorkerGroup", typeof(OptionalStringParameters), typeof(Views.ServerGroupFilterEdit), typeof(Views.ServerGroupFilterEdit), "1.0", Phase.Server, Phase.User)]
    public class ServerGroupFilter : FilterBase
    {
        private const string RegistryValue = "WorkerGroups";

        public ServerGroupFilter(TransactionalPropertyBag propertyBag, OptionalStringParameters parameters)
            : base(propertyBag)
        {
            // An empty value leaves FilterValue unset, and Validate later falls back to the
            // filter's Name.
            if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                FilterValue = parameters.FilterValue;
            }
        }

        public override string FilterValue
        {
            get { return PropertyBag.Get(() => FilterValue); }
            set { PropertyBag.Set(() => FilterValue, value); }
        }

        internal override IEnumerable<IAttribute> GetAttributes(Phase phase)
        {
            return new IAttribute[] { new RegistryAttributeType(phase, RegistryValueKind.MultiString, RegistryValue) };
        }

        public override string Synopsis
        {
            get { return Resources.Strings.WorkerGroupSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            // The existence test keeps a server without the registry value from matching. Deny
            // negates the whole expression, so such a server does pass a Deny filter.
            var expression = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.IsStringInMultistring(Expr.RegistryValue(RegistryValue), FilterValue, false));
            if (Mode == Mode.Deny)
            {
                expression = Expr.Not(expression);
            }
            return expression.Value;
        }

        public override void Validate()
        {
            base.Validate();
            if (String.IsNullOrEmpty(FilterValue))
            {
                // With no group given, the filter's own name is used as the group.
                FilterValue = Name;
            }
        }

        public override bool Matches(string search)
        {
            // This is a substring test that ignores case, so "Web" matches "WebFarm".
            return FilterValue.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        public override bool Overlaps(IFilter other)
        {
            var that = other as ServerGroupFilter;
            // Only another ServerGroupFilter naming the same group, ignoring case, overlaps. Mode
            // is not compared.
            return that != null && String.Equals(FilterValue, that.FilterValue, StringComparison.CurrentCultureIgnoreCase);
        }

        public override IFilter Clone()
        {
            // Empty parameters leave the constructor's value alone, so the clone takes FilterValue
            // only from the copied property bag.
            return new ServerGroupFilter(CopyPropertyBag(), new OptionalStringParameters());
        }

        protected override IEnumerable<string> DataProperties
        {
            // The name must match the FilterValue property name used by the property bag.
            get { return new[] { "FilterValue" }; }
        }
    }
}
