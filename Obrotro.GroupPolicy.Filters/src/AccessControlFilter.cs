/*
 * Models a filter that checks whether a client connected through an access gateway with a given
 * farm and condition, or without any gateway. The constructor turns cmdlet parameters into one of
 * two connection types and stores the type, farm and condition in the transactional property bag
 * inherited from FilterBase. Expression turns that state into a boolean test over three client
 * registry values, and GetAttributes declares those same values. Matches and Overlaps compare the
 * stored farm and condition as wildcard patterns. The summary, synopsis and token members all
 * branch on IsWithout.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Obrotro.GroupPolicy.Filters.AttributeTypes;
using Obrotro.GroupPolicy.Filters.Resources;
using Obrotro.GroupPolicy.Filters.Views;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Microsoft.Win32;

namespace Obrotro.GroupPolicy.Filters
{
    [Filter("AccessControl", typeof(AccessControlParameters), typeof(AccessControlFilterEdit), typeof(AccessControlFilterEdit), "1.0", Phase.User)]
    public class AccessControlFilter : FilterBase
    {
        /// <summary>
        /// Names of the three client registry values that the filter reads; GetAttributes and
        /// Expression must use the same names, or the expression would test values that no
        /// attribute declares.
        /// </summary>
        private const string InUseValue = "AGInUse";
        private const string FarmValue = "AGFarm";
        private const string ConditionValue = "AGTags";

        public AccessControlFilter(TransactionalPropertyBag propertyBag, AccessControlParameters param) : base(propertyBag)
        {
            // The switch decides the connection type; the farm and condition are stored only for
            // the gateway case.
            if (param.WithoutAccessGateway.IsPresent)
            {
                this.ConnectionType = AccessControlConnectionType.WithoutAccessGateway;
                // IsEmpty treats a pattern that matches the empty string as absent, so
                // "-WithoutAccessGateway -farm *" is accepted while "-farm Farm1" with the switch
                // throws.
                if (!IsEmpty(param.AccessGatewayFarm) || !IsEmpty(param.AccessCondition))
                {
                    throw new InvalidOperationException(Strings.AccessControlErrorNoAG);
                }
            }
            else
            {
                this.ConnectionType = AccessControlConnectionType.WithAccessGateway;
                // An omitted or empty farm or condition becomes "*", which matches any value in
                // Expression, Matches and Overlaps.
                this.AccessGatewayFarm = String.IsNullOrEmpty(param.AccessGatewayFarm) ? "*" : param.AccessGatewayFarm;
                this.AccessCondition = String.IsNullOrEmpty(param.AccessCondition) ? "*" : param.AccessCondition;
            }
        }

        /// <summary>
        /// Used only by Clone, which passes a bag that already holds every property, so nothing
        /// needs re-deriving from parameters.
        /// </summary>
        private AccessControlFilter(TransactionalPropertyBag propertyBag) : base(propertyBag)
        { }

        public AccessControlConnectionType ConnectionType
        {
            get { return PropertyBag.Get(() => ConnectionType); }
            set { PropertyBag.Set(() => ConnectionType, value); }
        }

        public string AccessGatewayFarm
        {
            get { return PropertyBag.Get(() => AccessGatewayFarm); }
            set { PropertyBag.Set(() => AccessGatewayFarm, value); }
        }

        public string AccessCondition
        {
            get { return PropertyBag.Get(() => AccessCondition); }
            set { PropertyBag.Set(() => AccessCondition, value); }
        }

        public override string FilterValue
        {
            // The value is derived for display, either a summary of farm and condition or the
            // fixed no-gateway text, so there is nothing to store.
            get 
            {
                if (!IsWithout)
                {
                    return Strings.AccessControlSummary(AccessGatewayFarm, AccessCondition);
                }
                return Strings.AccessControlWithoutAG;
            }
            set
            {
                // Callers must change ConnectionType, AccessGatewayFarm or AccessCondition instead
                // of assigning this derived value.
                throw new InvalidOperationException();
            }
        }

        public override void Validate()
        {
            base.Validate();
            // Repeats the constructor's rule because the properties can be changed afterwards, for
            // example switching to the no-gateway type while a farm pattern is still set.
            if (IsWithout && (!IsEmpty(AccessGatewayFarm) || !IsEmpty(AccessCondition)))
            {
                throw new InvalidOperationException(Strings.AccessControlErrorNoAG);
            }
        }

        internal override IEnumerable<IAttribute> GetAttributes(Phase phase)
        {
            // Declares a DWord in-use flag, a string farm name and a multi-string list of tags,
            // read in the given phase; Expression casts the flag to an integer and searches the
            // tags as a multi-string.
            return new IAttribute[]
                       {
                           new RegistryAttributeType(phase, RegistryValueKind.DWord, InUseValue),
                           new RegistryAttributeType(phase, RegistryValueKind.String, FarmValue),
                           new RegistryAttributeType(phase, RegistryValueKind.MultiString, ConditionValue)
                       };
        }

        public override string Synopsis
        {
            get { return Strings.AccessControlSynopsis(LocalizedMode, FilterValue); }
        }

        public override string Expression()
        {
            Expr.FABoolean expr;
            if (IsWithout)
            {
                // Without a gateway the test holds when the in-use flag is missing or equals 0.
                expr = Expr.Or(
                    Expr.Not(Expr.RegistryValueExists(InUseValue)),
                    Expr.Equal((Expr.FAInteger)Expr.RegistryValue(InUseValue), 0)
                );
            }
            else
            {
                // With a gateway, all three values must exist, the flag must be nonzero, the farm
                // must match the wildcard pattern and the condition must appear in the tag list;
                // the existence checks come first so the later reads have values to test.
                expr = Expr.And(
                    Expr.RegistryValueExists(InUseValue),
                    Expr.RegistryValueExists(FarmValue),
                    Expr.RegistryValueExists(ConditionValue),
                    Expr.Not(Expr.Equal((Expr.FAInteger)Expr.RegistryValue(InUseValue), 0)),
                    Expr.WildcardMatch(AccessGatewayFarm, Expr.RegistryValue(FarmValue)),
                    Expr.IsStringInMultistring(Expr.RegistryValue(ConditionValue), AccessCondition, false)
                );
            }
            // Deny inverts the whole test, so a Deny "without gateway" filter holds exactly when a
            // gateway is in use.
            if (this.Mode == Mode.Deny)
            {
                expr = Expr.Not(expr);
            }
            return expr.Value;
        }

        public override string DescriptionToken()
        {
            if (!IsWithout)
            {
                return FilterStringTable.Tokenize("AccessControlDescriptionWith",
                    this.ModeToken, this.AccessGatewayFarm, this.AccessCondition);
            }
            else
            {
                return FilterStringTable.Tokenize("AccessControlDescriptionWithout",
                    this.ModeToken, FilterStringTable.Tokenize("AccessControlWithoutAG"));
            }
        }

        public override string ReportingDescriptionToken()
        {
            if (!IsWithout)
            {
                // The key joins the connection case and the mode name, for example
                // "AccessControlReportingWithDeny" for a Deny filter using a gateway.
                return FilterStringTable.Tokenize("AccessControlReportingWith" + this.Mode.ToString(), 
                                      this.AccessGatewayFarm, this.AccessCondition);
            }
            return FilterStringTable.Tokenize("AccessControlReportingWithout" + this.Mode.ToString());                
        }

        public override string ReportingTrueToken()
        {
            if (!IsWithout)
            {
                return FilterStringTable.Tokenize("AccessControlReportingTrueWith" + this.Mode.ToString(),
                                        this.AccessGatewayFarm, this.AccessCondition);
            }
            return FilterStringTable.Tokenize("AccessControlReportingTrueWithout" + this.Mode.ToString());
        }

        public override string ReportingFalseToken()
        {
            if (!IsWithout)
            {
                return FilterStringTable.Tokenize("AccessControlReportingFalseWith" + this.Mode.ToString(), 
                                                  this.AccessGatewayFarm, this.AccessCondition);
            }
            return FilterStringTable.Tokenize("AccessControlReportingFalseWithout" + this.Mode.ToString());
        }

        protected override IEnumerable<string> DataProperties
        {
            // These names are serialized alongside the common FilterBase properties, so any new
            // stored property must be added here to survive a save and load.
            get { return new [] {"ConnectionType", "AccessGatewayFarm", "AccessCondition"}; }
        }

        public override bool Matches(string search)
        {
            // A no-gateway filter has no farm or condition text, so no search matches it.
            if (IsWithout)
            {
                return false;
            }
            // The stored farm and condition are the wildcard patterns and the search is the
            // literal text: a farm "Farm*" matches the search "FarmA", but a search of "Farm*"
            // does not match a farm "FarmA".
            if (!String.IsNullOrEmpty(AccessGatewayFarm) &&
                new WildcardPattern(AccessGatewayFarm).IsMatch(search))
                {
                    return true;
                }
            if (!String.IsNullOrEmpty(AccessCondition) &&
                new WildcardPattern(AccessCondition).IsMatch(search))
                {
                    return true;
                }
            return false;
        }

        public override bool Overlaps(IFilter other)
        {
            AccessControlFilter acFilter = other as AccessControlFilter;
            if (acFilter == null)
            {
                return false;
            }
            // Filters of different connection types never overlap, whatever their patterns.
            if (acFilter.ConnectionType != ConnectionType)
            {
                return false;
            }
            // All no-gateway filters test the same condition, so two of them always overlap.
            if (IsWithout)
            {
                return true;
            }
            // Farm and condition must both overlap, each checked in both directions; "Farm*"
            // against "FarmA" overlaps on the farm because the first pattern matches the second as
            // text.
            return (new WildcardPattern(AccessGatewayFarm).IsMatch(acFilter.AccessGatewayFarm) ||
                new WildcardPattern(acFilter.AccessGatewayFarm).IsMatch(AccessGatewayFarm)) &&
                    (new WildcardPattern(AccessCondition).IsMatch(acFilter.AccessCondition) ||
                     new WildcardPattern(acFilter.AccessCondition).IsMatch(AccessCondition));
        }

        public override IFilter Clone()
        {
            // The copied bag carries ConnectionType, farm, condition and the base properties, so
            // the clone skips the parameter defaults.
            return new AccessControlFilter(CopyPropertyBag());
        }

        private bool IsWithout
        {
            get { return this.ConnectionType == AccessControlConnectionType.WithoutAccessGateway; }
        }

        private static bool IsEmpty(string pattern)
        {
            // A pattern that matches the empty string, such as "*", counts as empty, the same as
            // null or "".
            return String.IsNullOrEmpty(pattern) || new WildcardPattern(pattern).IsMatch(String.Empty);
        }
    }
}
