// Stand-in for the wrappers of the Windows directory object picker dialog (a Windows host
// dialog, not available here): the members the filter editors call. No dialog is shown:
// ShowDialog returns false, as when the user cancels, and the selection is left unchanged.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obrotro.Win32.ObjectPicker
{
    /// <summary>
    /// Browses the directory for one container (e.g. an organizational unit).
    /// </summary>
    public class DsSingleContainerBrowser
    {
        /// <summary>
        /// Decides from the selected ADsPath whether OK may be pressed.
        /// </summary>
        public Func<string, bool> EnableOkFunc { get; set; }

        /// <summary>
        /// Decides from ADsPath, display name and object class whether an object is listed.
        /// </summary>
        public Func<string, string, string, bool> FilterFunc { get; set; }

        public string RootPath { get; set; }

        public string Path { get; set; }

        public bool ShowDialog(Window owner)
        {
            return false;
        }
    }

    /// <summary>
    /// Picks users or groups from the directory.
    /// </summary>
    public class DsIdentityPicker
    {
        private readonly List<DsIdentity> _identities = new List<DsIdentity>();

        public bool MultiSelect { get; set; }

        public IList<DsIdentity> Identities
        {
            get { return _identities; }
        }

        public bool ShowDialog(Window owner)
        {
            return false;
        }
    }

    public class DsIdentity
    {
        public string Name { get; set; }
    }
}
