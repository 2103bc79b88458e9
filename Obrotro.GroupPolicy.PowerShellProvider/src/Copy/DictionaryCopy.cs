using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// Handles IDictionary copy operations
    /// </summary>
    class DictionaryCopy : CopyHandler<IDictionary, object>
    {
        /// <summary>
        /// Initializes the DictionaryCopy class
        /// </summary>
        /// <param name="context">Context information for this copy operation</param>
        public DictionaryCopy(CopyContext context) : base(context) { }

        /// <summary>
        /// Validates that the source child can be removed from the source dictionary and added to the destination
        /// dictionary
        /// </summary>
        /// <param name="source">The source parent</param>
        /// <param name="child">The source child</param>
        /// <param name="newName">The new name for the child in the new list</param>
        /// <param name="newParent">The destination parent</param>
        protected override bool ValidateChild(IDictionary source, object child, object newName, IDictionary newParent)
        {
            // Keys are compared by the dictionary's own key comparer; with Force the duplicate is
            // allowed through for the base class to replace.
            if (newParent.ContainsKey(newName) && !base.Context.Provider.Force)
            {
                this.ErrorItemExists(base.Context.DestinationPath);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The default name that should be used when no DestinationFileName is specified when copying to another dictionary
        /// </summary>
        /// <param name="parent">The destination list</param>
        /// <param name="child">The child to copy</param>
        /// <returns>The name to use for the child in the new parent dictionary</returns>
        protected override object DefaultChildName(IDictionary parent, object child)
        {
            return KeyFor(parent, child);
        }

        /// <summary>
        /// Gets the children of an IDictionary, which is the collection of the dictionary's values
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <returns>The children objects</returns>
        protected override IEnumerable<object> GetChildren(IDictionary parent)
        {
            return parent.Values.Cast<object>();
        }

        /// <summary>
        /// Gets the name of a child as a string in an IDictionary
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="child">The child object</param>
        /// <returns>The name of the child</returns>
        protected override string GetChildName(IDictionary parent, object child)
        {
            return KeyFor(parent, child).ToString();
        }

        /// <summary>
        /// Removes a child from the parent dictionary without affecting the values
        /// </summary>
        /// <param name="parent">The parent, where the child will be removed</param>
        /// <param name="toDelete">The child to remove</param>
        protected override void Delete(IDictionary parent, object toDelete)
        {
            parent.Remove(KeyFor(parent, toDelete));
        }

        /// <summary>
        /// Copies a child to a new parent.
        /// </summary>
        /// <param name="child">The item that will be copied</param>
        /// <param name="newParent">The destination dictionary</param>
        /// <param name="newName">The new name of the child item</param>
        /// <returns>If the child item itself implements ICloneable, then the cloned item is returned.  Otherwise, the original
        /// parameter is returned. In either case, the item is always added to the destination IDictionary.</returns>
        protected override object Create(object child, IDictionary newParent, object newName)
        {
            ICloneable cloneable = child as ICloneable;
            if (cloneable != null)
            {
                child = cloneable.Clone();
            }

            // For a generic dictionary the first generic argument is the key type, so the textual
            // name is converted to it; a non-generic dictionary takes the name as given.
            Type accepted = newParent.GetType().GetGenericArguments().FirstOrDefault();
            object name = accepted != null ? Utilities.Convert(accepted, newName) : newName;

            // Add throws if the key still exists, which happens only when Force was not checked by
            // ValidateChild.
            newParent.Add(name, child);
            return child;
        }

        private static object KeyFor(IDictionary parent, object child)
        {
            // Values are matched by equal value; Single throws if the value is stored under two
            // keys or not at all.
            return parent.Keys.Cast<object>().Single(k => Equals(parent[k], child));
        }
    }
}
