/*
 * Gathers the items of a main folder and extra folders into one sorted list and shows one page of
 * it at a time through Items. Setting Path or Paths runs Load, which rebuilds the list, re-clamps
 * the page and replaces the folder watchers; setting ItemsThatCanFit only re-cuts the page. A
 * created, deleted or renamed entry runs Reload, which repeats Load and then raises DataChanged.
 * The page-indicator properties are computed on each read and raise no change notice of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using FileExplorer.ViewModel;

namespace FileExplorer.Model
{
    /// <summary>
    /// The desktop's items in pages: the items of Path and of each folder in Paths together, folders
    /// first, then by name, as many to a page as fit. The folders are watched; a change reloads them
    /// and raises DataChanged on the thread that created the service.
    /// </summary>
    public class ObservableFileSystemExplorerService
    {
        /// <summary>Up to this many pages are shown as dots, more as "page / pages".</summary>
        const int MaxGraphicalPages = 8;

        /// <summary>
        /// Captured at construction; null when built on a thread without a context, and reloads
        /// then run on the watcher's own thread.
        /// </summary>
        readonly SynchronizationContext context = SynchronizationContext.Current;
        readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Every item of every folder, sorted; Items holds only the current page's slice.
        /// </summary>
        List<DirInfo> allItems = new List<DirInfo>();
        string path;
        string[] paths = new string[0];
        int itemsThatCanFit;
        int currentPage;

        public event EventHandler DataChanged;

        public ObservableFileSystemExplorerService()
        {
            Items = new ObservableCollection<ObservableDirInfo>();
        }

        /// <summary>The items of the current page.</summary>
        public ObservableCollection<ObservableDirInfo> Items { get; private set; }

        /// <summary>The main folder (the user's desktop).</summary>
        public string Path
        {
            get { return path; }
            set { path = value; Load(); }
        }

        /// <summary>Folders listed together with Path (the common desktop).</summary>
        public string[] Paths
        {
            get { return paths; }
            set { paths = value ?? new string[0]; Load(); }
        }

        public int ItemsThatCanFit
        {
            get { return itemsThatCanFit; }
            set { itemsThatCanFit = value; ShowPage(currentPage); }
        }

        public int TotalPages
        {
            // Ceiling division: 17 items at 8 a page give (17+7)/8 = 3; no room or no items gives
            // 1, so the page clamp always has a last page.
            get { return itemsThatCanFit <= 0 || allItems.Count == 0 ? 1 : (allItems.Count + itemsThatCanFit - 1) / itemsThatCanFit; }
        }

        /// <summary>The current page, counted from 1.</summary>
        public int DisplayCurrentPage
        {
            get { return currentPage + 1; }
        }

        public bool ShowPageIndicators { get { return TotalPages > 1; } }
        public bool ShowGraphicalPageIndicators { get { return TotalPages <= MaxGraphicalPages; } }
        public bool ShowTextPageIndicators { get { return TotalPages > MaxGraphicalPages; } }

        /// <summary>
        /// Dots 1 and 2 need no flag, since indicators only appear with two pages or more.
        /// </summary>
        public bool ShowPage3 { get { return TotalPages >= 3; } }
        public bool ShowPage4 { get { return TotalPages >= 4; } }
        public bool ShowPage5 { get { return TotalPages >= 5; } }
        public bool ShowPage6 { get { return TotalPages >= 6; } }
        public bool ShowPage7 { get { return TotalPages >= 7; } }
        public bool ShowPage8 { get { return TotalPages >= 8; } }

        public bool Page1Selected { get { return currentPage == 0; } }
        public bool Page2Selected { get { return currentPage == 1; } }
        public bool Page3Selected { get { return currentPage == 2; } }
        public bool Page4Selected { get { return currentPage == 3; } }
        public bool Page5Selected { get { return currentPage == 4; } }
        public bool Page6Selected { get { return currentPage == 5; } }
        public bool Page7Selected { get { return currentPage == 6; } }
        public bool Page8Selected { get { return currentPage == 7; } }

        /// <summary>Stays on the first page at the start.</summary>
        public void GoToPrevPage()
        {
            ShowPage(currentPage - 1);
        }

        /// <summary>Stays on the last page at the end.</summary>
        public void GoToNextPage()
        {
            ShowPage(currentPage + 1);
        }

        void ShowPage(int page)
        {
            // Clamps to 0..TotalPages-1, so Prev on the first page and Next on the last re-show
            // the same page, and a shrunken list falls back to its new last page.
            currentPage = Math.Max(0, Math.Min(page, TotalPages - 1));
            Items.Clear();
            // With no room set, the page stays empty.
            if (itemsThatCanFit > 0)
            {
                foreach (DirInfo item in allItems.Skip(currentPage * itemsThatCanFit).Take(itemsThatCanFit))
                {
                    Items.Add(new ObservableDirInfo(item));
                }
            }
        }

        void Load()
        {
            // Path comes first, then Paths; null or empty entries are dropped before listing and
            // watching.
            var folders = new[] { path }.Concat(paths).Where(f => !string.IsNullOrEmpty(f)).ToList();
            // Items from different folders are not deduplicated; true sorts before false, so a
            // folder "Zeta" precedes "alpha.txt".
            allItems = folders.SelectMany(DirInfo.List)
                .OrderByDescending(d => d.IsFolder)
                .ThenBy(d => d.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            ShowPage(currentPage);
            Watch(folders);
        }

        void Watch(List<string> folders)
        {
            foreach (FileSystemWatcher old in watchers)
            {
                old.Dispose();
            }
            watchers.Clear();
            // A missing folder gets no watcher, so creating it later goes unseen until Path or
            // Paths is set again.
            foreach (string folder in folders.Where(Directory.Exists))
            {
                var watcher = new FileSystemWatcher(folder);
                watcher.Created += OnFolderChanged;
                watcher.Deleted += OnFolderChanged;
                watcher.Renamed += OnFolderChanged;
                // An edit to a file's contents raises none of these events and does not reload.
                watcher.EnableRaisingEvents = true;
                watchers.Add(watcher);
            }
        }

        void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            if (context != null)
            {
                // Post queues without waiting, so several quick changes each queue a full reload.
                context.Post(_ => Reload(), null);
            }
            else
            {
                Reload();
            }
        }

        void Reload()
        {
            Load();
            EventHandler handler = DataChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
