using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider.Copy
{
    /// <summary>
    /// Contains the operations that are specific to copying within a Scope PropertiesPath in the Provider
    /// </summary>
    class ScopeCopy : CopyHandler<Scope, FilterSet>
    {
        /// <summary>
        /// Remembered across children so one Yes to All or No to All answer covers the rest of this
        /// copy.
        /// </summary>
        private bool _yesToAll;
        private bool _noToAll;

        /// <summary>
        /// Initializes the ScopeCopy class
        /// </summary>
        /// <param name="context">Context information for this copy operation</param>
        public ScopeCopy(CopyContext context) : base(context) { }

        /// <summary>
        /// Duplicate FilterSet names will just trigger an exception, not just append or duplicate
        /// </summary>
        protected override bool CheckForDuplicates { get { return false; } }

        /// <summary>
        /// Validates that two scopes can copy between each other (they have to be computer to computer or user to user)
        /// </summary>
        /// <param name="source">The source scope</param>
        /// <param name="dest">The destination scope</param>
        /// <returns>True if the destination is valid; otherwise false.</returns>
        protected override bool ValidateDestination(Scope source, Scope dest)
        {
            // Filter sets apply to either computer or user settings, so copying across phases is
            // refused.
            if (source.Phase != dest.Phase)
            {
                this.Context.Provider.WriteError(new ErrorRecord(
                    new System.ArgumentException(Strings.ErrorCopyInvalidPhase(PathElements.PhaseToElement[source.Phase], PathElements.PhaseToElement[dest.Phase])),
                    "InvalidPhase", ErrorCategory.InvalidArgument, this.Context.DestinationPath));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Vallidates that a setting filter can be copied into the destination scope.
        /// </summary>
        /// <param name="source">The source parent</param>
        /// <param name="child">The source child</param>
        /// <param name="newName">The new name for the child in the new list</param>
        /// <param name="newParent">The destination parent</param>
        protected override bool ValidateChild(Scope source, FilterSet child, object newName, Scope newParent)
        {
            // The unfiltered set always exists and is merged in Create, so only named sets are
            // checked for a clash.
            if (!child.IsUnfiltered)
            {
                FilterSet existingItem = newParent.FilterSets.SingleOrDefault(c => c.Name.Equals(newName.ToString(), System.StringComparison.OrdinalIgnoreCase));
                
                if (existingItem != null && this.Context.Provider.Force)
                {
                    newParent.DeleteFilterSet(existingItem);
                }
            }

            // Only the first uninstalled setting decides for a Yes to All or No to All answer
            // already given; otherwise the user is asked per setting.
            foreach (SettingNode setting in child.Settings().Where(s => !s.InstalledSettingType))
            {
                if (this._yesToAll)
                {
                    return true;
                }
                else if (this._noToAll)
                {
                    return false;
                }
                else if (!this.Context.Provider.ShouldContinue(Strings.CopyUninstalledSetting(setting.Name), this.Context.Visitor.ShouldProcessAction, ref this._yesToAll, ref this._noToAll))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the available FilterSets to be copied in the source Scope
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <returns>The children objects</returns>
        protected override IEnumerable<FilterSet> GetChildren(Scope parent)
        {
            return parent.FilterSets;
        }

        /// <summary>
        /// Returns the name of a child FilterSet object
        /// </summary>
        /// <param name="parent">The parent object</param>
        /// <param name="child">The child object</param>
        /// <returns>The Filter's name</returns>
        protected override string GetChildName(Scope parent, FilterSet child)
        {
            return child.Name;
        }

        /// <summary>
        /// Removes a child from the parent scope
        /// </summary>
        /// <param name="parent">The parent scope</param>
        /// <param name="toDelete">The FilterSet child to delete</param>
        protected override void Delete(Scope parent, FilterSet toDelete)
        {
            parent.DeleteFilterSet(toDelete);
        }

        /// <summary>
        /// Copies a child filter set to a new parent Scope
        /// </summary>
        /// <param name="child">The item that will be copied</param>
        /// <param name="newParent">The destination Scope</param>
        /// <param name="newName">The new name of the child item</param>
        /// <returns>The newly created FilterSet</returns>
        protected override FilterSet Create(FilterSet child, Scope newParent,  object newName)
        {
            string destName = newName.ToString();
            // Copying the unfiltered set onto the name "Unfiltered" merges into the existing
            // unfiltered set instead of creating a second one.
            if (!child.IsUnfiltered || !"Unfiltered".Equals(destName, StringComparison.OrdinalIgnoreCase))
            {
                FilterSet newSet = newParent.CreateFilterSet();
                newSet.CopyFrom(child, destName);
                // New sets go last in priority: with 2 existing sets the count is 3 after
                // creation, giving priority 4.
                newSet.Priority = newParent.FilterSets.Count + 1;
                newSet.Commit();
                // The committed set is looked up again by exact name because Commit stores a new
                // instance in the scope.
                return newParent.FilterSets.Single(fs => fs.Name == destName);
            }
            else
            {
                FilterSet unfilteredSet = newParent.FilterSets.Single(fs => fs.IsUnfiltered);
                unfilteredSet.CopyFrom(child);
                return unfilteredSet;
            }
        }
    }
}
