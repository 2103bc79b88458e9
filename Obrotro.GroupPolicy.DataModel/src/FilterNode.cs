namespace Obrotro.GroupPolicy.DataModel
{
    using Obrotro.GroupPolicy.Filters;
    using Obrotro.GroupPolicy.Utilities.Transactions;

    /// <summary>
    /// A filter of a filter set, with the attribute of its filter type. Edits go through BeginEdit
    /// and Commit on a clone of the filter.
    /// </summary>
    public class FilterNode
    {
        private readonly FilterNode _original;

        internal FilterNode(IFilter filter, FilterAttribute attribute)
            : this(filter, attribute, null)
        {
        }

        private FilterNode(IFilter filter, FilterAttribute attribute, FilterNode original)
        {
            Filter = filter;
            Attribute = attribute;
            _original = original;
        }

        public IFilter Filter { get; private set; }

        public FilterAttribute Attribute { get; private set; }

        /// <summary>
        /// A node holding a clone of the filter, outside any collection; Commit writes it back.
        /// </summary>
        public FilterNode BeginEdit()
        {
            return new FilterNode(Filter.Clone(), Attribute, this);
        }

        /// <summary>
        /// Writes the clone's stored form into the original filter in one transaction: committing
        /// raises the filter's Preparing (its validation), and a validation error leaves the filter
        /// as it was and reaches the caller as thrown.
        /// </summary>
        public void Commit()
        {
            TransactionalCommit.Run(() => _original.Filter.Deserialize(Filter.Serialize()));
        }
    }
}
