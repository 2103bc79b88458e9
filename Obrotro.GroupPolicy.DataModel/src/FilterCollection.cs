namespace Obrotro.GroupPolicy.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using Obrotro.GroupPolicy.DataModel.ContainerData;
    using Obrotro.GroupPolicy.Filters;
    using Obrotro.GroupPolicy.Utilities;
    using Obrotro.GroupPolicy.Utilities.Transactions;
    using global::Unity;
    using global::Unity.Resolution;
    using ScriptingLib;

    /// <summary>
    /// The filters of one filter set. They are stored in the set's group twice: as metadata, each
    /// filter's type and stored form, from which they are read back, and as the engine filters
    /// that decide where the set's settings apply.
    /// </summary>
    public class FilterCollection : TransactionalCollection<FilterNode>
    {
        private const string FiltersMetaData = "Filters";

        private readonly IUnityContainer _container;

        internal FilterCollection(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The filter types that can be used in this set's phase.
        /// </summary>
        public IEnumerable<FilterAttribute> AvailableFilters
        {
            get
            {
                Phase phase = _container.Resolve<Phase>();
                return _container.Resolve<FilterTypes>().Values.Where(a => a.Phases.Contains(phase));
            }
        }

        public FilterAttribute GetAttribute(IFilter filter)
        {
            return _container.Resolve<FilterTypes>()[filter.GetType()];
        }

        public FilterNode Add(IFilter filter)
        {
            var node = new FilterNode(filter, GetAttribute(filter));
            Add(node);
            return node;
        }

        /// <summary>
        /// Adds a new filter of the named type (FilterAttribute.Name, any case), built from the
        /// type's dynamic parameters when given.
        /// </summary>
        public FilterNode Add(string name, string typeName, object dynamicParameters)
        {
            IFilter filter = CreateFilter(typeName, dynamicParameters);
            filter.Name = name;
            return Add(filter);
        }

        public void CopyFrom(FilterCollection other)
        {
            Clear();
            foreach (FilterNode node in other.ToArray())
            {
                Add(node.Filter.Clone());
            }
        }

        internal void LoadDocument(IEnumerable<IGPFMetaDataString> metaData)
        {
            Clear();
            IGPFMetaDataString filters = metaData.FirstOrDefault(m => m.Name.Equals(FiltersMetaData, StringComparison.OrdinalIgnoreCase));
            if (filters == null || string.IsNullOrEmpty(filters.Text))
            {
                return;
            }

            foreach (XElement stored in XElement.Parse(filters.Text).Elements("Filter"))
            {
                IFilter filter = CreateFilter((string)stored.Attribute("Type"), null);
                filter.Deserialize(Encoding.UTF8.GetBytes(stored.Value));
                Add(filter);
            }
        }

        internal void SaveMetaData(IGPFGroup group)
        {
            var filters = new XElement(
                FiltersMetaData,
                this.Select(n => new XElement("Filter", new XAttribute("Type", n.Attribute.Name), Encoding.UTF8.GetString(n.Filter.Serialize()))));
            using (var com = new ComDisposer())
            {
                group.EnsureMetaData(com, FiltersMetaData, filters.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// Writes the enabled filters as engine filters, one level of groups for each filter type
        /// and mode in the order they first appear: the set's own group, then a chain of nested
        /// groups named after the filter type. At each level, allow filters admit a match of any of
        /// them ("or"), while deny filters, whose expressions are negated, each exclude theirs
        /// ("and"). Returns the innermost group, where the settings belong.
        /// </summary>
        internal IGPFGroup SaveFilters(ComDisposer com, IGPFGroup group)
        {
            IGPFGroup level = group;
            int depth = 0;
            DeleteFilter(com, level);
            foreach (var kind in this.Where(n => n.Filter.Enabled).GroupBy(n => new { n.Attribute.Name, n.Filter.Mode }))
            {
                if (depth > 0)
                {
                    level = level.EnsureGroup(com, kind.Key.Name, depth);
                    DeleteFilter(com, level);
                }

                IGPFFilter filter = com.Add(level.CreateFilter());
                filter.LogicalType = kind.Key.Mode == Mode.Allow ? "or" : "and";
                foreach (FilterNode node in kind)
                {
                    IGPFFilterElement element = com.Add(filter.CreateElement(node.Filter.Expression()));
                    element.Description = node.Filter.DescriptionToken();
                    element.ReportingDescriptionValue = node.Filter.ReportingDescriptionToken();
                    element.ReportingTrueResultValue = node.Filter.ReportingTrueToken();
                    element.ReportingFalseResultValue = node.Filter.ReportingFalseToken();
                }

                depth++;
            }

            return level;
        }

        private static void DeleteFilter(ComDisposer com, IGPFGroup group)
        {
            IGPFFilter old = com.Add(group.Filter);
            if (old != null)
            {
                old.Delete();
            }
        }

        /// <summary>
        /// Filters are registered under their type name in upper case. Each gets its own empty
        /// property bag; the dynamic parameters, when given, replace the type's default ones.
        /// </summary>
        private IFilter CreateFilter(string typeName, object dynamicParameters)
        {
            var overrides = new List<ResolverOverride> { new DependencyOverride(typeof(TransactionalPropertyBag), new TransactionalPropertyBag()) };
            if (dynamicParameters != null)
            {
                overrides.Add(new DependencyOverride(dynamicParameters.GetType(), dynamicParameters));
            }

            return _container.Resolve<IFilter>(typeName.ToUpperInvariant(), overrides.ToArray());
        }
    }
}
