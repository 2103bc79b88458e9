using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// Contains the operations that are specific to copying within a FilterCollection
    /// </summary>
    class FilterCopy : CopyHandler<FilterCollection, FilterNode>
    {
        /// <summary>
        /// Initializes the FilterCopy operation
        /// </summary>
        /// <param name="context">Context information for this copy operation</param>
        public FilterCopy(CopyContext context) : base(context) { }

        /// <summary>
        /// Validates that the source filter can be copied to the destination filter collection
        /// </summary>
        /// <param name="source">The source parent</param>
        /// <param name="child">The source child</param>
        /// <param name="newName">The new name for the child in the new list</param>
        /// <param name="newParent">The destination parent</param>
        protected override bool ValidateChild(FilterCollection source, FilterNode child, object newName, FilterCollection newParent)
        {
            // A filter can only go into a collection that offers its attribute type; otherwise the
            // item is rejected with a non-terminating error.
            if (!newParent.AvailableFilters.Contains(child.Attribute))
            {
                this.Context.Provider.WriteError(new ErrorRecord(new System.ArgumentException(Strings.ErrorCopyInvalidFilterType(child.Attribute.LocalizedName)),
                    "InvalidFilterType", ErrorCategory.InvalidArgument, child.Filter));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the available filters to be copied in the source FilterCollection
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <returns>The children objects</returns>
        protected override IEnumerable<FilterNode> GetChildren(FilterCollection parent)
        {
            return parent;
        }

        /// <summary>
        /// Returns the name of a child filter object
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="child">The child object</param>
        /// <returns>The Filter's name</returns>
        protected override string GetChildName(FilterCollection parent, FilterNode child)
        {
            return child.Filter.Name;
        }

        /// <summary>
        /// Removes a child filter from a FilterCollection.
        /// </summary>
        /// <param name="parent">The FilterCollection from which the filter will be removed</param>
        /// <param name="toDelete">The filter to remove</param>
        protected override void Delete(FilterCollection parent, FilterNode toDelete)
        {
            parent.Remove(toDelete);
        }

        /// <summary>
        /// Copies a child filter to a new parent FilterCollection
        /// </summary>
        /// <param name="child">The item that will be copied</param>
        /// <param name="newParent">The destination FilterCollection</param>
        /// <param name="newName">The new name of the child item</param>
        /// <returns>The added filter</returns>
        protected override FilterNode Create(FilterNode child, FilterCollection newParent, object newName)
        {
            // The copy is made through an edit clone so the source node stays unchanged when
            // renamed.
            FilterNode node = child.BeginEdit();
            node.Filter.Name = newName.ToString();
            // The filter itself, not the node, is added; the returned node is the edited clone
            // used for naming the output.
            newParent.Add(node.Filter);
            return node;
        }
    }
}
