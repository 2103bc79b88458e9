using System;
using System.Collections.Generic;
using System.Security.Principal;
using Obrotro.GroupPolicy.Filters.AttributeTypes;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Filters on the user, or a group the user belongs to. The name is resolved to a SID when it
    /// is set, and the engine checks the SID against the user's token, so no evidence is needed.
    /// </summary>
    [Filter("User", typeof(OptionalStringParameters), typeof(Views.UserFilterEdit), typeof(Views.UserFilterEdit), "1.0", Phase.User)]
    public class UserFilter : FilterBase
    {
        public UserFilter(TransactionalPropertyBag propertyBag, OptionalStringParameters parameters)
            : base(propertyBag)
        {
            if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                FilterValue = parameters.FilterValue;
            }
        }

        /// <summary>
        /// The account name; setting it resolves the SID first, so a name that does not resolve
        /// changes neither.
        /// </summary>
        public override string FilterValue
        {
            get { return PropertyBag.Get(() => FilterValue); }
            set
            {
                PropertyBag.Set(() => Sid, Resolve(value));
                PropertyBag.Set(() => FilterValue, value);
            }
        }

        /// <summary>
        /// The account's SID in its string form (S-1-...).
        /// </summary>
        public string Sid
        {
            get { return PropertyBag.Get(() => Sid); }
        }

        internal override IEnumerable<IAttribute> GetAttributes(Phase phase)
        {
            return new IAttribute[] { };
        }

        public override string Synopsis
        {
            get { return Resources.Strings.UserSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            var sid = new SecurityIdentifier(Sid);
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            var expression = Expr.CheckSidMembership(bytes);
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
                FilterValue = Name;
            }
        }

        public override bool Matches(string search)
        {
            return FilterValue.IndexOf(search, StringComparison.CurrentCultureIgnoreCase) != -1;
        }

        public override bool Overlaps(IFilter other)
        {
            var that = other as UserFilter;
            return that != null && String.Equals(Sid, that.Sid, StringComparison.OrdinalIgnoreCase);
        }

        public override IFilter Clone()
        {
            return new UserFilter(CopyPropertyBag(), new OptionalStringParameters());
        }

        protected override IEnumerable<string> DataProperties
        {
            get { return new[] { "FilterValue", "Sid" }; }
        }

        private static string Resolve(string name)
        {
            try
            {
                return new NTAccount(name).Translate(typeof(SecurityIdentifier)).Value;
            }
            catch (SystemException ex)
            {
                throw new InvalidOperationException(Resources.Strings.UserErrorResolveFailed(name), ex);
            }
        }
    }
}
