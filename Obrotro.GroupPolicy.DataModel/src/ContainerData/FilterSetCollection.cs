/*
 * A transactional collection of FilterSet that adds no behaviour beyond its base.
 */
namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal class FilterSetCollection : Obrotro.GroupPolicy.Utilities.Transactions.TransactionalCollection<FilterSet>
    {
        public FilterSetCollection()
            : base()
        {
        }
    }
}
