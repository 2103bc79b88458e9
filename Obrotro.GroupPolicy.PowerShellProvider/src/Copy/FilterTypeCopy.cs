/*
 * Copies or moves filter nodes between two filter types. Nodes are read from the type's Nodes,
 * while adding and removing go through its ParentCollection, so a copied node lands in the
 * collection that owns the destination type. A node whose attribute differs from the destination
 * type's is rejected.
 */
using System.Collections.Generic;
using System.Management.Automation;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    class FilterTypeCopy : CopyHandler<FilterType, FilterNode>
    {
        public FilterTypeCopy(CopyContext context)
            : base(context)
        { }

        protected override bool ValidateChild(FilterType source, FilterNode child, object newName, FilterType newParent)
        {
            // A mismatch writes a non-terminating error, and the false return makes
            // CopyHandler.Copy stop for all remaining nodes, not just this one.
            if (newParent.Attribute != child.Attribute)
            {
                this.Context.Provider.WriteError(new ErrorRecord(
                    new System.ArgumentException(Strings.ErrorCopyInvalidFilterType(child.Attribute.LocalizedName)),
                    "InvalidFilterType", ErrorCategory.InvalidArgument, child.Filter));
                return false;
            }
            return true;
        }

        protected override IEnumerable<FilterNode> GetChildren(FilterType parent)
        {
            return parent.Nodes;
        }

        protected override string GetChildName(FilterType parent, FilterNode child)
        {
            return child.Filter.Name;
        }

        protected override void Delete(FilterType parent, FilterNode toDelete)
        {
            // Also called by the base class to drop a same-named node already in the destination
            // when Force is set, because CheckForDuplicates keeps its default of true.
            parent.ParentCollection.Remove(toDelete);
        }

        /// <summary>
        /// The base class builds the written item path from the returned node's filter name.
        /// </summary>
        protected override FilterNode Create(FilterNode child, FilterType newParent, object newName)
        {
            FilterNode node = child.BeginEdit();
            node.Filter.Name = newName.ToString();
            newParent.ParentCollection.Add(node.Filter);
            return node;
        }
    }
}
