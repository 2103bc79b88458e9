using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// Handles the copying operations within an IList
    /// </summary>
    class ListCopy : CopyHandler<IList, object>
    {
        /// <summary>
        /// Initializes the ListCopy class
        /// </summary>
        /// <param name="context">Context information for this copy operation</param>
        public ListCopy(CopyContext context) : base(context) { }

        /// <summary>
        /// The default name to use based on the number of items in the destination IList
        /// </summary>
        /// <param name="parent">The destination list</param>
        /// <param name="child">The child to copy</param>
        /// <returns>The default lists name, "[0]"</returns>
        protected override object DefaultChildName(IList parent, object child)
        {
            // With no explicit name the item is appended: a list of 3 items gives the external
            // index for position 3.
            return parent.Count.ExternalIndex();
        }

        /// <summary>
        /// Indicates that a IList allows duplicate items with the same index
        /// </summary>
        protected override bool CheckForDuplicates { get { return false; } }

        /// <summary>
        /// Gets the children of an IList, which is the IList itself
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <returns>The children objects</returns>
        protected override IEnumerable<object> GetChildren(IList parent)
        {
            // Lists are matched by external index strings, so wildcards apply to names like "[0]".
            return parent.Cast<object>();
        }

        /// <summary>
        /// Gets the search name of a child object in an IList
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="child">The child object</param>
        /// <returns>A string in the "[x]" format</returns>
        protected override string GetChildName(IList parent, object child)
        {
            // IndexOf returns the first equal item, so duplicate values in a list all get the
            // first one's index.
            return parent.IndexOf(child).ExternalIndex();
        }

        /// <summary>
        /// Removes a child from a list
        /// </summary>
        /// <param name="parent">The parent, where the child will be removed</param>
        /// <param name="toDelete">The child to remove</param>
        protected override void Delete(IList parent, object toDelete)
        {
            // Remove deletes the first equal item, which for duplicate values may not be the
            // copied one.
            parent.Remove(toDelete);
        }

        /// <summary>
        /// Copies a child to a new parent.
        /// </summary>
        /// <param name="child">The item that will be copied</param>
        /// <param name="newParent">The destination list</param>
        /// <param name="newName">The new name of the child item</param>
        /// <returns>If the child item itself implements ICloneable, then the cloned item is returned.  Otherwise, the original
        /// parameter is returned. In either case, the item is always added to the destination IList.</returns>
        protected override object Create(object child, IList newParent, object newName)
        {
            ICloneable cloneable = child as ICloneable;
            if (cloneable != null)
            {
                child = cloneable.Clone();
            }

            // The external name is converted back to an internal index so the item is inserted at
            // the requested position.
            newParent.InsertPSObject(newName.ToString().InternalIndex(), child);
            return child;
        }
    }
}
