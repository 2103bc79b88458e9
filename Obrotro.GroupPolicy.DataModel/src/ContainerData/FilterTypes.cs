/*
 * Maps each exported type in the IFilter assembly that carries FilterAttribute to that attribute.
 * RegisterFilters then registers each such type as a named IFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.Filters;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal class FilterTypes : ReadOnlyDictionary<Type, FilterAttribute>
    {
        internal FilterTypes() : this(LoadTypes()) { }
        protected FilterTypes(Dictionary<Type, FilterAttribute> types) : base(types) { }

        private static Dictionary<Type, FilterAttribute> LoadTypes()
        {
            // Inherited attributes are ignored. A type carrying two of them would make
            // ToDictionary throw on the repeated key.
            var qualifiedFilterTypes = from type in typeof(IFilter).Assembly.GetExportedTypes()
                                       from FilterAttribute attribute in type.GetCustomAttributes(typeof(FilterAttribute), false)
                                       select new { type, attribute };
            return qualifiedFilterTypes.ToDictionary(f => f.type, f => f.attribute);
        }
    }
}
