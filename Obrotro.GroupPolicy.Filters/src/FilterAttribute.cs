/*
 * Describes a filter class: its name, its parameter and UI types, the phases it applies in and a
 * minimum version. The name also yields two resource keys that are resolved by reflection each
 * time the localized text is read.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Obrotro.GroupPolicy.Filters
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class FilterAttribute : Attribute
    {
        private readonly string _localizedNameToken;
        private readonly string _localizedExplanationToken;

        public FilterAttribute(string name, Type dynamicParameters, Type editControl, Type viewControl,
                               string version, params Phase[] phases)
        {
            Name = name;
            Phases = phases;
            DynamicParameters = dynamicParameters;
            EditControl = editControl;
            ViewControl = viewControl;
            // Parsed at construction, so "1.0" becomes Version 1.0, and a malformed string throws
            // when the attribute is instantiated.
            SupportedOn = new Version(version);

            // For name "OU" the keys are "OUFilterName" and "OUFilterExplanation", which must
            // exist as static properties on Resources.Strings.Raw.
            _localizedNameToken = name + "FilterName";
            _localizedExplanationToken = name + "FilterExplanation";
        }

        public string Name { get; private set; }

        /// <summary>
        /// Reads the property through reflection on every access; if Raw has no property with that
        /// name, GetProperty yields null and the call throws.
        /// </summary>
        public string LocalizedName { get { return (string)typeof(Resources.Strings.Raw).GetProperty(_localizedNameToken).GetValue(null, null); } }

        public string LocalizedExplanation { get { return (string)typeof(Resources.Strings.Raw).GetProperty(_localizedExplanationToken).GetValue(null, null); } }

        public Type DynamicParameters { get; private set; }

        public Type EditControl { get; private set; }

        public Type ViewControl { get; private set; }

        public IEnumerable<Phase> Phases { get; private set; }

        public Version SupportedOn { get; private set; }
    }
}
