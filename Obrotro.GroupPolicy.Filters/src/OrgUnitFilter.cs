/*
 * Filters on organizational-unit membership. The unit is kept in the property bag as an LDAP path,
 * and the expression checks membership of that path, negated in Deny mode. The unit may be given
 * as a full DN or as a bare name that a directory search resolves. Setting DN always re-derives
 * FilterValue from it, so the two stay in step.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq.Expressions;
using System.Management.Automation;
using System.Text.RegularExpressions;
using Obrotro.GroupPolicy.Filters.AttributeTypes;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("OU", typeof(OrgUnitParameters), typeof(Views.OrgUnitFilterEdit), typeof(Views.OrgUnitFilterEdit), "1.0", Phase.Server, Phase.User)]
    public sealed class OrgUnitFilter: FilterBase
    {
        #region Construction

        public OrgUnitFilter(
          TransactionalPropertyBag propertyBag,
          OrgUnitParameters parameters
        )
            : base(propertyBag)
        {
            // At most one of DN and FilterValue may be supplied. With neither, nothing is set
            // here, so values come from the bag (as Clone relies on) or later from Validate.
            if (!String.IsNullOrEmpty(parameters.DN))
            {
                if (!String.IsNullOrEmpty(parameters.FilterValue))
                {
                    throw new ParameterBindingException(Resources.Strings.OUErrorInvalidParameters);
                }

                DN = parameters.DN;
            }
            else if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                FilterValue = parameters.FilterValue;
            }
        }

        #endregion

        #region Public properties

        public override string FilterValue
        {
            get { return PropertyBag.Get(() => FilterValue, String.Empty); }
            set
            {
                // Backslash is escaped first so that later escapes are not escaped again. "R
                // (East)" searches for Name=R \28East\29.
                var searcher = new DirectorySearcher { Filter = "(&(Name=" + value.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00").Replace(",", "\\,").Replace("=", "\\=") + ")(objectcategory=organizationalUnit))" };
                
                var matches = searcher.FindAll();

                // Exactly one OU must match; zero or several matches throw and leave DN unchanged.
                if (matches.Count == 0)
                {
                    throw new InvalidOperationException(Resources.Strings.OUErrorNotFound);
                }

                if (matches.Count > 1)
                {
                    throw new InvalidOperationException(Resources.Strings.OUErrorAmbiguous(value));
                }

                // The match's full LDAP path goes through the DN setter, so the stored FilterValue
                // becomes its first OU= component, not the text the caller typed.
                DN = matches[0].Path;
            }
        }

        public string DN
        {
            get { return PropertyBag.Get(() => DN); }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.Strings.OUErrorDNEmpty);
                }
                if (!value.StartsWith("LDAP://", StringComparison.CurrentCulture))
                {
                    value = "LDAP://" + value;
                }

                PropertyBag.Set(() => DN, value);
                PropertyBag.Set(() => FilterValue, Regex.Match(DN, @"OU=(?<1>.+?)(?<!\\),", RegexOptions.IgnoreCase).Groups[1].Value);
            }
        }

        public override string Synopsis
        {
            get
            {
                return Resources.Strings.OUSynopsis(LocalizedMode, FilterValue);
            }
        }
        #endregion

        #region FilterBase implementation

        public override string Expression()
        {
            // DN converts implicitly to a quoted string literal.
            var orgUnitCheck = Expr.CheckOUMembership(DN);

            if (Mode == Mode.Deny)
            {
                orgUnitCheck = Expr.Not(orgUnitCheck);
            }

            return orgUnitCheck.Value;
        }

        public override void Validate()
        {
            base.Validate();

            if (string.IsNullOrEmpty(DN))
            {
                // Falls back to resolving the filter's Name as an OU name, which throws if the
                // search finds none or several.
                FilterValue = Name;
            }
        }

        public override bool Matches(string search)
        {
            // Case-insensitive substring search over the display name.
            return FilterValue.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        public override bool Overlaps(IFilter other)
        {
            if (other is OrgUnitFilter == false)
            {
                return false;
            }

            // Only another OU filter with the same DN, compared ignoring case, counts as
            // overlapping.
            return DN.Equals(((OrgUnitFilter)other).DN, StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Implementation details

        protected override IEnumerable<string> DataProperties { get { return new[] { "DN", "FilterValue" }; } }

        internal override IEnumerable<IAttribute> GetAttributes(Phase phase)
        {
            // This filter contributes no attributes in any phase.
            return new IAttribute[] { };
        }

        public override IFilter Clone()
        {
            // Empty parameters make the constructor set nothing, leaving DN and FilterValue as
            // copied in the bag.
            return new OrgUnitFilter(CopyPropertyBag(), new OrgUnitParameters());
        }

        #endregion
    }

    public class OrgUnitParameters
    {
        [Parameter(Mandatory = false, Position = 10)]
        [FilterValueParameter]
        public string FilterValue { get; set; }

        [Parameter(Mandatory = false, Position = 11)]
        public string DN { get; set; }
    }
}
