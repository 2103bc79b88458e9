/*
 * Filters the server and user phases by a DesktopKind enum value. The string FilterValue is
 * derived from the enum name, and setting FilterValue parses text back into the enum. Expression
 * compares the "DesktopKind" registry value with that name. The synopsis and token members build
 * resource keys by appending the kind, and for reporting also the mode, to fixed prefixes.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    public class DesktopKindParameters
    {
        /// <summary>
        /// When the parameter is omitted, FilterValue keeps the enum's default value.
        /// </summary>
        [FilterValueParameter]
        [Parameter(Mandatory = false, Position = 10)]
        public DesktopKind FilterValue { get; set; }
    }

    [Filter("DesktopKind", typeof(DesktopKindParameters), typeof(Views.DesktopKindFilterEdit), typeof(Views.DesktopKindFilterEdit), "1.0", Phase.Server, Phase.User)]
    public class DesktopKindFilter : FilterBase
    {
        private const string RegistryValue = "DesktopKind";

        public DesktopKindFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag, DesktopKindParameters parameters)
            : base(propertyBag)
        {
            PropertyBag.Set(() => Kind, parameters.FilterValue);
            PropertyBag.Set(() => FilterValue, parameters.FilterValue.ToString());
        }

        public DesktopKind Kind
        {
            get { return PropertyBag.Get(() => Kind); }
            set
            {
                PropertyBag.Set(() => Kind, value);
                // The bag's FilterValue entry is kept in step with Kind, although the FilterValue
                // getter derives its text from Kind and not from this entry.
                PropertyBag.Set(() => FilterValue, value.ToString());
            }
        }

        public override string FilterValue
        {
            get
            {
                return Kind.ToString();
            }
            set
            {
                // Parsing ignores case. Text that names no member throws ArgumentException, and a
                // numeric string parses to that number even when no member has that value.
                Kind = (DesktopKind) Enum.Parse(typeof (DesktopKind), value, true);
            }
        }

        internal override IEnumerable<AttributeTypes.IAttribute> GetAttributes(Phase phase)
        {
            return new[] { new AttributeTypes.RegistryAttributeType(phase, RegistryValue) };
        }

        public override void Validate()
        {
            base.Validate();
            // None is treated as unset and replaced by parsing Name as a kind; a Name that is not a
            // kind name throws.
            if (Kind == DesktopKind.None)
            {
                FilterValue = Name;
            }
        }

        public override string Synopsis
        {
            get { return Resources.Strings.DesktopKindSynopsis(LocalizedMode, LocalizedKind); }
        }

        public override string Expression()
        {
            var expression = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.Equal(Expr.RegistryValue(RegistryValue), FilterValue));
            if (Mode == Mode.Deny)
            {
                expression = Expr.Not(expression);
            }

            return expression.Value;
        }

        public override string DescriptionToken()
        {
            return FilterStringTable.Tokenize(
                "DesktopKindDescription",
                ModeToken,
                KindToken);
        }

        public override string ReportingDescriptionToken()
        {
            // The mode is appended by its name, so a Deny filter looks up
            // "DesktopKindReportingDeny", with the kind token as its argument.
            return FilterStringTable.Tokenize(
                "DesktopKindReporting" + Mode,
                KindToken);
        }

        public override string ReportingTrueToken()
        {
            return FilterStringTable.Tokenize(
                "DesktopKindReportingTrue" + Mode,
                KindToken);
        }

        public override string ReportingFalseToken()
        {
            return FilterStringTable.Tokenize(
                "DesktopKindReportingFalse" + Mode,
                KindToken);
        }

        public override bool Matches(string search)
        {
            // A search hits if it appears in either the enum name or its localized label.
            return StringContains(FilterValue, search) || StringContains(LocalizedKind, search);
        }

        public override bool Overlaps(IFilter other)
        {
            var that = other as DesktopKindFilter;
            if (that == null)
            {
                return false;
            }
            // Only the kind is compared, so two filters with the same kind overlap whatever their
            // modes are.
            return Kind == that.Kind;
        }

        protected override IEnumerable<string> DataProperties
        {
            get { return new[] { "Kind" }; }
        }

        public override IFilter Clone()
        {
            // The kind is passed again through the parameters, so the constructor rewrites Kind
            // and the FilterValue entry over the copied bag.
            return new DesktopKindFilter(CopyPropertyBag(), new DesktopKindParameters {FilterValue = Kind});
        }

        private string LocalizedKind
        {
            // The resource key is "DesktopKind" followed by the enum name, looked up in the
            // culture set on the resource class.
            get { return Resources.Strings.ResourceManager.GetString(RegistryValue + Kind, Resources.Strings.Culture); }
        }

        private string KindToken
        {
            get
            {
                return FilterStringTable.Tokenize(RegistryValue + Kind);
            }
        }

        private static bool StringContains(string lhs, string rhs)
        {
            // The search is culture-aware and ignores case. An empty rhs counts as found, because
            // IndexOf returns 0 for it, so an empty search matches every kind filter.
            return lhs.IndexOf(rhs, StringComparison.CurrentCultureIgnoreCase) != -1;
        }
    }
}
