/*
 * A read-only transactional view of FilterNode items that passes the given collection straight to
 * the base wrapper.
 */
using System.Diagnostics.Contracts;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal class ReadOnlyFilterCollection : Obrotro.GroupPolicy.Utilities.Transactions.ReadOnlyTransactionalCollection<FilterNode>
    {
        public ReadOnlyFilterCollection(Obrotro.GroupPolicy.Utilities.Transactions.TransactionalCollection<FilterNode> filters) : base(filters) { }
    }
}
