using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace FileExplorer.ViewModel
{
    /// <summary>
    /// The shell window's start menu: its list (DirViewVM), the pinned programs and the nav folders.
    /// </summary>
    public class ExplorerWindowViewModel
    {
        public enum RecentType
        {
            Documents,
            Programs
        }

        /// <summary>
        /// Lists startDirectory through the traversal map, or the recent documents if it is null.
        /// </summary>
        public ExplorerWindowViewModel(string startDirectory, Dictionary<string, string[]> dictionary)
        {
            NavLinks = new List<string>();
            DirViewVM = new DirViewModel(dictionary);
            DirViewVM.GoToDirectory(startDirectory);

            // The programs the user pinned to the Windows start menu.
            string pinned = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Microsoft\Internet Explorer\Quick Launch\User Pinned\StartMenu");
            PinnedItems = new ObservableCollection<DirInfo>(DirInfo.List(pinned));
        }

        /// <summary>The start menu's nav folders (My Documents, My Pictures, Recent Items, All Programs).</summary>
        public List<string> NavLinks { get; private set; }

        public DirViewModel DirViewVM { get; private set; }

        public ObservableCollection<DirInfo> PinnedItems { get; private set; }

        /// <summary>The folder the start menu lists; null lists the recent items.</summary>
        public string CurrentDirectory
        {
            get { return DirViewVM.CurrentDirectory; }
            set { DirViewVM.GoToDirectory(value); }
        }

        /// <summary>Which recent items are listed; setting it lists them.</summary>
        public RecentType RecentState
        {
            get { return DirViewVM.RecentState; }
            set
            {
                DirViewVM.RecentState = value;
                DirViewVM.GoToDirectory(null);
            }
        }
    }
}
