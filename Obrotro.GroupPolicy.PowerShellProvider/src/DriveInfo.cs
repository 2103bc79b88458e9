/*
 * Wraps a PowerShell drive around a set of policy scopes and registers each scope with
 * ModelWatcher. The scope model is built from dynamic parameters, or it is passed in directly.
 * Save and Refresh act on every scope in the model. Path resolution and validation split a drive
 * path and hand the remaining elements to the model's path-walking methods. A visitor counter is
 * raised around saving and path walking and lowered in finally blocks, so HasActiveVisitor reports
 * whether one of these is under way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    /// <summary>
    /// Adds additional properties to the PSDriveInfo class
    /// </summary>
    public class DriveInfo : PSDriveInfo
    {
        /// <summary>
        /// Set only by the public constructor, and null for drives built directly from scopes;
        /// Refresh reuses it to refresh the descriptors.
        /// </summary>
        private RuntimeDefinedParameterDictionary _diParams;
        private int _visitors;

        /// <summary>
        /// Initializes a new instance of the DriveInfo class
        /// </summary>
        /// <param name="drive">The PS drive information object</param>
        /// <param name="diParams">The parameters used to generate the model</param>
        public DriveInfo(PSDriveInfo drive, RuntimeDefinedParameterDictionary diParams)
            : this(drive, GpoDescriptors.CreateModel(diParams))
        {
            this._diParams = diParams;
        }

        /// <summary>
        /// The root is rebuilt by CreateRoot so that it starts with this drive's own name.
        /// </summary>
        internal DriveInfo(PSDriveInfo drive, IEnumerable<Scope> scopes) : base(new PSDriveInfo(drive.Name, drive.Provider, CreateRoot(drive.Name, drive.Root), drive.Description, drive.Credential))
        {
            this.AutoWriteBack = true;
            this.Model = scopes;
            foreach (Scope scope in this.Model)
            {
                ModelWatcher.Watch(this, scope);
            }
        }

        /// <summary>
        /// Indicates whether or not the provider should write back the changes right after Set-Path-ItemProperty operations
        /// </summary>
        public bool AutoWriteBack { get; set; }

        /// <summary>
        /// Saves all changes in the provider
        /// </summary>
        public void Save()
        {
            try
            {
                this.AddVisitor();
                foreach (Scope scope in this.Model)
                {
                    scope.Save();
                }
            }
            finally
            {
                this.RemoveVisitor();
            }
        }

        /// <summary>
        /// Replaces the provider's current model with a model created from fresh copies of the current policy environment
        /// </summary>
        public void Refresh()
        {
            // Null when the drive was built from a ready-made scope list, so only the scopes are
            // refreshed.
            if (this._diParams != null)
            {
                GpoDescriptors.Refresh(this._diParams);
            }
            foreach (Scope scope in this.Model)
            {
                scope.Refresh(true);
            }
        }

        #region Internal implementation details

        internal IEnumerable<Scope> Model { get; private set; }

        internal void AddVisitor()
        {
            this._visitors++;
        }

        internal void RemoveVisitor()
        {
            // Keeps the count from going negative when removals outnumber additions.
            if (this._visitors > 0)
            {
                this._visitors--;
            }
        }

        internal bool HasActiveVisitor { get { return this._visitors > 0; } }

        internal void ResolvePath(string path, ModelVisitor visitor)
        {
            try
            {
                this.AddVisitor();
                string[] elements = SplitPath(path);
                // The first element is the drive part itself, so it is skipped. For example,
                // "G:\Scope\Set" splits into G:, Scope and Set, and the queue holds Scope and Set,
                // with resolved paths rooted at Name plus ":\".
                this.Model.ResolvePath(base.Name + ":\\", new Queue<string>(elements.Skip(1)), visitor);
            }
            finally
            {
                this.RemoveVisitor();
            }
        }

        internal bool IsValidPath(string path)
        {
            try
            {
                this.AddVisitor();
                string[] elements = SplitPath(path);
                return this.Model.IsValidPath(new Queue<string>(elements.Skip(1)));
            }
            finally
            {
                this.RemoveVisitor();
            }
        }

        internal static readonly char[] PathSeparators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>
        /// Both separator characters split the path, and empty entries from doubled or trailing
        /// separators are dropped, so "a\\b/" gives a and b.
        /// </summary>
        internal static string[] SplitPath(string path)
        {
            return path.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string CreateRoot(string name, string userRoot)
        {
            // Keeps only the text after the last colon, then adds the drive name and volume
            // separator unless already present. For example, name G with root "X:\Pol" gives
            // "\Pol", then "G:\Pol".
            string root = userRoot.Split(':').Last();
            if (!root.StartsWith(name + Path.VolumeSeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                root = name + Path.VolumeSeparatorChar + root;
            }
            return root;
        }

        #endregion
    }
}
