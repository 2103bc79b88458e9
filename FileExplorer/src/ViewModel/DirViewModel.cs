using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace FileExplorer.ViewModel
{
    /// <summary>
    /// The start menu's list: the folder being browsed, or the recent items when no folder is.
    /// Browsing follows a traversal map: each key is a folder whose value lists the folders shown
    /// together when it is opened; NULLPATH as a value marks a level above which Back does not browse
    /// (Back then returns to the recent items).
    /// </summary>
    public class DirViewModel
    {
        /// <summary>The same mark as ChameleonWindow.NULLPATH.</summary>
        public const string NULLPATH = "NULL_PATH";

        Dictionary<string, string[]> dictionary;
        readonly List<DirInfo> recentPrograms = new List<DirInfo>();

        public DirViewModel(Dictionary<string, string[]> dictionary)
        {
            this.dictionary = dictionary ?? new Dictionary<string, string[]>();
            Items = new ObservableCollection<DirInfo>();
            RecentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
        }

        public ObservableCollection<DirInfo> Items { get; private set; }

        /// <summary>The folder listed, or null while the recent items are listed.</summary>
        public string CurrentDirectory { get; private set; }

        public DirInfo CurrentItem { get; set; }

        public ExplorerWindowViewModel.RecentType RecentState { get; set; }

        /// <summary>Where Windows keeps shortcuts to the recently opened documents.</summary>
        public string RecentFolder { get; set; }

        /// <summary>
        /// Sets the traversal map: its entries are laid over the current map (merge), or it replaces it.
        /// </summary>
        public void UpdateDictionary(Dictionary<string, string[]> dict, bool merge = true)
        {
            if (!merge)
            {
                dictionary = dict;
                return;
            }
            var merged = new Dictionary<string, string[]>(dictionary, dictionary.Comparer);
            foreach (var entry in dict)
            {
                merged[entry.Key] = entry.Value;
            }
            dictionary = merged;
        }

        /// <summary>
        /// Lists a folder, merged with the folders the map gives for it (a sub-folder present in more
        /// than one is listed once); null lists the recent items.
        /// </summary>
        public void GoToDirectory(string path)
        {
            IEnumerable<DirInfo> items;
            if (path == null)
            {
                CurrentDirectory = null;
                items = RecentState == ExplorerWindowViewModel.RecentType.Documents
                    ? DirInfo.List(RecentFolder).OrderByDescending(d => d.LastWriteTime)
                    : (IEnumerable<DirInfo>)recentPrograms;
            }
            else
            {
                string[] folders;
                if (!dictionary.TryGetValue(path, out folders))
                {
                    folders = new[] { path };
                }
                folders = folders.Where(f => f != NULLPATH).ToArray();
                // A folder the map redirects elsewhere (a library location's parent) is listed as the
                // folder it points to, so Back goes on from there.
                CurrentDirectory = folders.Length == 0 || folders.Contains(path) ? path : folders[0];

                var seenFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                items = folders.SelectMany(DirInfo.List).Where(d => !d.IsFolder || seenFolders.Add(d.Name));
            }

            var list = items.ToList();
            Items.Clear();
            foreach (DirInfo item in list)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// Opens the current item: a folder is listed, anything else is started by the shell. A program
        /// started from outside the recent documents goes to the front of the recent programs.
        /// </summary>
        public void OpenCurrentObject()
        {
            DirInfo item = CurrentItem;
            if (item == null)
            {
                return;
            }
            if (item.IsFolder)
            {
                GoToDirectory(item.Path);
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(item.Path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Framework.Trace.WriteLine("Could not open " + item.Path + ": " + ex.Message, Framework.AppComponents.ChameleonWindowView, Framework.Level.Error);
                return;
            }

            if (item.DirType == (int)DirInfo.DirInfoType.ProgramShortcut
                && !string.Equals(Path.GetDirectoryName(item.Path), RecentFolder, StringComparison.OrdinalIgnoreCase))
            {
                recentPrograms.RemoveAll(p => string.Equals(p.Path, item.Path, StringComparison.OrdinalIgnoreCase));
                recentPrograms.Insert(0, item);
            }
        }

        /// <summary>
        /// Goes up one folder; from the top of a browsed tree (a root, or a parent the map marks with
        /// NULLPATH), back to the recent items.
        /// </summary>
        public void OpenParentObject()
        {
            if (CurrentDirectory == null)
            {
                return;
            }
            string parent = Path.GetDirectoryName(CurrentDirectory);
            string[] folders;
            if (parent == null || (dictionary.TryGetValue(parent, out folders) && folders.Contains(NULLPATH)))
            {
                GoToDirectory(null);
            }
            else
            {
                GoToDirectory(parent);
            }
        }
    }
}
