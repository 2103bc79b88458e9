using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Provider;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// The set-path-itemproperty method can do a copy as well as a move operation.  To do so, it gets instantiated with
    /// a copy source and destination (path and item, respectively) and then iterates over the children of the source parent
    /// accordingly.
    /// 
    /// Each of these use generic parameters to avoid having to write the generic code for a copy for each supported type:
    /// </summary>
    /// <typeparam name="TParent">The parent type being copied, like IDictionary or Scope</typeparam>
    /// <typeparam name="TChild">The individual child like object, string or FilterSet</typeparam>
    abstract class CopyHandler<TParent, TChild>
        where TParent : class
        where TChild : class
    {
        /// <summary>
        /// Gets the raw child objects of a parent
        /// </summary>
        /// <param name="parent">The parent dictionary or list</param>
        /// <returns>The children objects</returns>
        protected abstract System.Collections.Generic.IEnumerable<TChild> GetChildren(TParent parent);
        
        /// <summary>
        /// Returns a normalized name for a child object
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="child">The child object</param>
        /// <returns>The child name</returns>
        protected abstract string GetChildName(TParent parent, TChild child);

        /// <summary>
        /// Called when a settuing is moved, it removes that setting from its current parent
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="toDelete">The object to remove</param>
        protected abstract void Delete(TParent parent, TChild toDelete);

        /// <summary>
        /// Creates a new object based on an existing object, using a newName.
        /// </summary>
        /// <param name="child">The child to use as a source</param>
        /// <param name="newParent">The new parent that will receieve the child</param>
        /// <param name="newName">The new name of the child</param>
        /// <returns>The created object</returns>
        protected abstract TChild Create(TChild child, TParent newParent, object newName);

        /// <summary>
        /// Initializes the CopyHandler base class
        /// </summary>
        /// <param name="context">Context information for this copy operation</param>
        public CopyHandler(CopyContext context)
        {
            this.Context = context;
        }

        /// <summary>
        /// Copies (or moves) a set of children from its current parent into the destination path
        /// </summary>
        /// <param name="parent">The parent we're copying from</param>
        /// <param name="parentPath">The PSDrive path of the parent</param>
        /// <returns>True if available child objects are copied over; otherwise, false.</returns>
        public bool Copy(TParent parent, string parentPath)
        {
            using (CopyDestination<TParent, TChild> dest = new CopyDestination<TParent, TChild>(this.Context))
            {
                if (dest.DestinationParent == null)
                {
                    this.ErrorInvalidDestination(parentPath, this.Context.DestinationPath, this.Context.SourcePath);
                    return false;
                }

                if (!this.ValidateDestination(parent, dest.DestinationParent))
                {
                    return false;
                }

                // The child list is materialised before the loop because Create and Delete change
                // the parent and destination collections while iterating.
                TChild[] children = this.GetChildren(parent)
                    .Select(child => new { child, name = this.GetChildName(parent, child) })
                    .Where(a => this.Context.Pattern.IsMatch(a.name))
                    .Where(a => this.Context.Visitor.AcceptItem(parentPath, a.name))
                    .Select(a => a.child)
                    .ToArray();

                bool operationApproved = false;
                TChild exactMatch = dest.ExactMatch;
                foreach (TChild child in children)
                {
                    // An explicit destination file name applies to every matched child, so a
                    // wildcard copy with a named target reuses that one name for each child.
                    object destName = dest.DestinationFileName ?? this.DefaultChildName(dest.DestinationParent, child);
                    if (!this.ValidateChild(parent, child, destName, dest.DestinationParent))
                    {
                        return false;
                    }

                    if (this.CheckForDuplicates)
                    {
                        // An exact match found by CopyDestination wins over the name search;
                        // SingleOrDefault throws if two children share the name ignoring case.
                        TChild existingItem = exactMatch ?? this.GetChildren(dest.DestinationParent)
                            .SingleOrDefault(c => this.GetChildName(dest.DestinationParent, c).Equals(destName.ToString(), System.StringComparison.OrdinalIgnoreCase));

                        // Without Force an existing item is left in place and Create is still
                        // called, so the handler's ValidateChild must reject the duplicate first.
                        if (existingItem != null && this.Context.Provider.Force)
                        {
                            this.Delete(dest.DestinationParent, existingItem);
                            exactMatch = null;
                        }
                    }

                    TChild destItem = this.Create(child, dest.DestinationParent, destName);
                    // Set only after a child is created, so an empty match list returns false and
                    // skips the scope registration below.
                    operationApproved = true;

                    if (this.Context.Move)
                    {
                        // The source is deleted only after the copy exists, so a failing Create
                        // leaves the original in place.
                        this.Delete(parent, child);
                    }

                    // The name is read from the created item because Create may rename or reindex
                    // it.
                    string newItemName = Path.Combine(dest.DestinationParentPath, this.GetChildName(dest.DestinationParent, destItem));
                    this.Context.Provider.WriteItemObject(destItem, newItemName, Provider.IsContainer(newItemName));
                }

                if (operationApproved)
                {
                    // The destination scope is recorded once so later write-back covers it even
                    // though the visitor only walked the source path.
                    Scope destinationScope = this.Context.Provider.ScopeOf(dest.DestinationParentPath);
                    if (!this.Context.Visitor.VisitedScopes.Values.Contains(destinationScope))
                    {
                        this.Context.Visitor.VisitedScopes[dest.DestinationParentPath] = destinationScope;
                    }
                }

                return operationApproved;
            }
        }

        /// <summary>
        /// Validates that the source and destination parents are valid
        /// </summary>
        /// <param name="source">The source parent</param>
        /// <param name="dest">The destination parent</param>
        /// <returns>True if the source and destination parents are valid; otherwise false</returns>
        protected virtual bool ValidateDestination(TParent source, TParent dest)
        {
            return true;
        }

        /// <summary>
        /// Validates that a source child can be copied to a destination
        /// </summary>
        /// <param name="source">The source parent</param>
        /// <param name="child">The source child</param>
        /// <param name="newName">The new name for the child in the new list</param>
        /// <param name="newParent">The destination parent</param>
        /// <returns>True if the source child can be copied to the destination, otherwise false.</returns>
        protected virtual bool ValidateChild(TParent source, TChild child, object newName, TParent newParent)
        {
            return true;
        }

        /// <summary>
        /// The name that should be used if none first comes back from CopyDestination.DestinationFileName
        /// Used by copy operations that are copying into a IDictionary or IList
        /// </summary>
        /// <param name="parent">The destination dictionary or list</param>
        /// <param name="child">The child being copied</param>
        /// <returns>The object to use for the child's name in the destination dictionary or list</returns>
        protected virtual object DefaultChildName(TParent parent, TChild child)
        {
            return this.GetChildName(parent, child);
        }

        /// <summary>
        /// Checks to see whether or not we should check for duplicates in the destination parent.
        /// This is mostly used for IDictionaries and IList's that allow a duplicate name / index
        /// to be added.
        /// </summary>
        protected virtual bool CheckForDuplicates { get { return true; } }

        /// <summary>
        /// The context information for the current copy operation
        /// </summary>
        protected CopyContext Context { get; private set; }

        /// <summary>
        /// Used to generate a error message when the destinationPath is invalid
        /// </summary>
        /// <param name="sourcePath">The source path</param>
        /// <param name="destinationPath">The destination path</param>
        /// <param name="inputPath">The path that was actually typed or given to Item in Set-Path-ItemProperty</param>
        protected void ErrorInvalidDestination(string sourcePath, string destinationPath, string inputPath)
        {
            // Throws a terminating error, so the caller's return after this call is reached only
            // if the provider does not throw.
            this.Context.Provider.ThrowTerminatingError(new ErrorRecord(
                new System.ArgumentException(Strings.ErrorCopyInvalidDestination(Path.Combine(sourcePath, Path.GetFileName(inputPath)), destinationPath)),
                "ErrorInvalidDestination", ErrorCategory.InvalidArgument, destinationPath));
        }

        /// <summary>
        /// Used to generate an error message when the destination already contains the item
        /// </summary>
        /// <param name="destinationPath">The full path of the destination</param>
        protected void ErrorItemExists(string destinationPath)
        {
            // Non-terminating: the current item fails but the pipeline continues.
            this.Context.Provider.WriteError(new ErrorRecord(new System.ArgumentException(Strings.ErrorCopyDestinationExists(destinationPath)), "ErrorItemExists", ErrorCategory.InvalidArgument, destinationPath));
        }
    }
}
