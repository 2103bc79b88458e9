/*
 * Builds a user-phase filter that holds a wildcard pattern and tests it against the "ClientName"
 * registry value that GetAttributes declares. Expression requires that value to exist and to match
 * the pattern. The constructor stores a supplied pattern without checking it; Validate later fills
 * an empty pattern from Name and checks its characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("ClientName", typeof(OptionalStringParameters), typeof(Views.ClientNameFilterEdit), typeof(Views.ClientNameFilterEdit), "1.0", Phase.User)]
    public class ClientNameFilter : FilterBase
    {
        private const string RegistryValue = "ClientName";

        public ClientNameFilter(Utilities.Transactions.TransactionalPropertyBag propertyBag, OptionalStringParameters parameters)
            : base(propertyBag)
        {
            // The constructor writes to the property bag directly. An unsupplied value leaves
            // FilterValue unset, and a supplied one skips the character check until Validate or
            // the setter runs.
            if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                PropertyBag.Set(() => FilterValue, parameters.FilterValue);
            }
        }

        internal override IEnumerable<AttributeTypes.IAttribute> GetAttributes(Phase phase)
        {
            return new[] { new AttributeTypes.RegistryAttributeType(phase, RegistryValue) };
        }

        public override string Synopsis
        {
            get { return Resources.Strings.ClientNameSynopsis(LocalizedMode, FilterValue); }
        }

        public override string FilterValue
        {
            get { return PropertyBag.Get(() => FilterValue); }
            set
            {
                ValidateClientName(value);
                PropertyBag.Set(() => FilterValue, value);
            }
        }

        public override string Expression()
        {
            var expression = Expr.And(
                Expr.RegistryValueExists(RegistryValue),
                Expr.WildcardMatch(FilterValue, Expr.RegistryValue(RegistryValue)));

            // The negation wraps both conditions, so under Deny a machine without the registry
            // value also satisfies the expression.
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
                // An empty value falls back to the filter's Name, assigned through the setter so
                // that it is checked as it is stored.
                FilterValue = Name;
            }
            ValidateClientName(FilterValue);
        }

        private static void ValidateClientName(string clientName)
        {
            if (String.IsNullOrEmpty(clientName))
            {
                throw new InvalidOperationException(Resources.Strings.ClientNameErrorEmptyName);
            }

            var langValidChars = Resources.Strings.ClientNameValidCharacters;

            const string validChars = "~!@#$%^&=+-_{}`'*?";
            // A character passes if it is a letter or digit, is in the fixed punctuation set, or
            // is in the localized list. For example "PC-07" passes, while "PC 07" fails unless the
            // localized list holds a space.
            var invalidChars = from c in clientName
                               where !Char.IsLetterOrDigit(c)
                               where validChars.IndexOf(c) == -1
                               where langValidChars.IndexOf(c) == -1
                               select c;
            if (invalidChars.Any())
            {
                throw new InvalidOperationException(Resources.Strings.ClientNameErrorInvalidName);
            }
        }

        public override IFilter Clone()
        {
            // Empty parameters make the constructor set nothing, so the copied property bag alone
            // supplies the pattern.
            return new ClientNameFilter(CopyPropertyBag(), new OptionalStringParameters());
        }

        public override bool Matches(string search)
        {
            // This is an ordinal, case-sensitive substring test. FilterValue has to be set here,
            // because Contains is called on it.
            return FilterValue.Contains(search);
        }

        public override bool Overlaps(IFilter other)
        {
            var that = other as ClientNameFilter;
            if (that == null)
            {
                return false;
            }
            // Overlap runs one way only. A filter holding "PC*" overlaps one holding "PC", but not
            // the reverse, because only this filter's pattern is searched.
            return Matches(that.FilterValue);
        }

        protected override IEnumerable<string> DataProperties
        {
            get { return new[] { "FilterValue" }; }
        }
    }
}
