/*
 * Runs a full-screen shell window with a paged grid of desktop items, a start menu with pinned
 * items, a folder list and navigation links, plus wallpaper, sizing and log-off handling. On load
 * it builds a path dictionary that pairs the user and common Programs folders and their same-named
 * subfolders, then gives it to the explorer view model. It also creates a file system service
 * whose page size follows the window size. Start menu clicks either open a file and close the menu
 * or enter a folder, pushing the current scroll offset onto a stack that the back button pops.
 * InitNav must run before CreateDictionary, because the dictionary reads the navigation paths
 * InitNav collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using System.Runtime.InteropServices;

using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using FileExplorer.Framework;
using System.Windows.Shell;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Resources;

using System.Linq;


namespace FileExplorer.View
{
    /// <summary>
    /// Interaction logic for ChameleonWindow.xaml
    /// </summary>
    public partial class ChameleonWindow : Window
    {
        //for strongly typed databinding to the viewmodel
        ViewModel.ExplorerWindowViewModel _viewModel;
        /// <summary>
        /// Feeds the desktop grid (dirList) and the page indicators. It is null until
        /// ChameleonWindow_Loaded runs, so handlers that can fire earlier must check it first.
        /// </summary>
        Model.ObservableFileSystemExplorerService sys;

        
        /// <summary>
        /// Stored as the only element of a dictionary value for folders above a navigation root, in
        /// place of a list of real paths.
        /// </summary>
        public static readonly string NULLPATH = "NULL_PATH";
        //dictionary of directory paths
        static Dictionary<string, string[]> combined_programs_dictionary;
        /// <summary>
        /// Filled by InitNav from the navigation labels and read afterwards by CreateDictionary and
        /// ChameleonWindow_Loaded.
        /// </summary>
        List<string> NavPaths = new List<string>();

        /// <summary>
        /// These CSIDL values are passed to SHGetSpecialFolderPathW to resolve the shell folders
        /// used for the dictionary, the nav links and the common desktop.
        /// </summary>
        public const int CSIDL_PROGRAMS = 0x0002;    // \user name\Start Menu\Programs
        public const int CSIDL_COMMON_STARTMENU = 0x0016;    // All Users\Start Menu
        public const int CSIDL_COMMON_PROGRAMS = 0X0017;    // All Users\Start Menu\Programs
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019;	// All Users\Desktop

        /// <summary>
        /// Back-navigation stack of scroll offsets. A value is pushed on each folder entry, popped
        /// by the back button and emptied when the start menu is toggled.
        /// </summary>
        Stack<double> scrollbarOffsets = new Stack<double>();

        public ChameleonWindow()
        {
            // The handlers are attached after InitializeComponent so the named XAML elements they
            // use already exist.
            InitializeComponent();
            this.Loaded += ChameleonWindow_Loaded;
            this.SizeChanged += ChameleonWindow_SizeChanged;
            
        }
        
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The native handle exists only from OnSourceInitialized onward, so the style changes
            // below cannot be made in the constructor.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            int extendedStyle = Win32.GetWindowLong(hwnd, Win32.GWL_EXSTYLE);
            int stylePre = Win32.GetWindowLong(hwnd, Win32.GWL_STYLE);

            try
            {
                // ORs WS_EX_DLGMODALFRAME into the current extended style so the existing extended
                // bits are kept.
                int resStyle = Win32.SetWindowLong(hwnd, Win32.GWL_EXSTYLE, extendedStyle | Win32.WS_EX_DLGMODALFRAME);
                Trace.WriteLine("Cham Window, OnSourceInitialized, set WindwoLong(style): " + resStyle.ToString(), AppComponents.ChameleonWindowView);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Cham Window, OnSourceInitialized, Failed to set WindwoLong(style): " + exc.Message, AppComponents.ChameleonWindowView, Level.Error);
            }

            try
            {
                //do not redraw or resize
                bool resSuccess = Win32.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, Win32.SWP_NOMOVE | Win32.SWP_NOSIZE | Win32.SWP_NOZORDER);
                // A SetWindowPos call with NOMOVE, NOSIZE and NOZORDER leaves position, size and
                // stacking as they are after the style change.
                Trace.WriteLine("Cham Window, OnSourceInitialized, set WindowPos: " + resSuccess.ToString(), AppComponents.ChameleonWindowView);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("Cham Window, OnSourceInitialized, Failed to set WindwoPos: " + exc.Message, AppComponents.ChameleonWindowView, Level.Error);
            }

            //adjust window position and size settings to match this screen
            AdjustSizeOnStartup();

            //bind sort descriptions for pinned items listbox
            Pinned.Items.SortDescriptions.Clear();
            // Pinned items are listed alphabetically by display name, and any earlier sort is
            // cleared first so the sorts do not stack.
            Pinned.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));

        }

        void ChameleonWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = e.NewSize.Height;
            double width = e.NewSize.Width;

            // Each resize keeps the window anchored at the top-left corner with the new size.
            AdjustSize((int)width, (int)height);

            Trace.WriteLine(string.Format("ChameleonWindow_SizeChanged: {0}x{1}", e.NewSize.Width, e.NewSize.Height), AppComponents.ChameleonWindowView);

            if (sys != null)
            {
                // Recomputes how many desktop items fit per page, then refreshes the dots and
                // labels because the page count may have changed.
                sys.ItemsThatCanFit = CalculateItemsPerPage(height, width);
                UpdatePageIndicators();
            }
        }

        public static ImageSource GetCurrentDesktopWallpaper()
        {
            uint SPI_GETDESKWALLPAPER = 0x0073;
            int MAX_PATH = 260;
            ImageSource image = null;
            // The buffer holds MAX_PATH null characters for SystemParametersInfo to write the
            // wallpaper path into.
            string wallpaper = new string('\0', MAX_PATH);
            Win32.SystemParametersInfo((int)SPI_GETDESKWALLPAPER, wallpaper.Length, wallpaper, 0);
            // The path ends at the first null character. An empty result, or a path whose file is
            // missing, makes the method return null.
            string path = wallpaper.Substring(0, wallpaper.IndexOf('\0'));

            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                try
                {
                    // A decode failure is only logged, and null is returned.
                    image = new BitmapImage(new Uri(path, UriKind.Absolute));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("GetCurrentDesktopWallpaper failed to read the file " + path, AppComponents.ChameleonWindowView, Level.Error);
                    Trace.WriteLine("GetCurrentDesktopWallpaper failed to read the file, exception message: " + ex.Message, AppComponents.ChameleonWindowView, Level.Error);
                }
            }

            return image;
        }

        internal void AdjustSizeOnStartup()
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // Uses the bounds of the monitor that holds this window, not the primary screen.
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);
                System.Drawing.Rectangle rect = screen.Bounds;

                this.Width = rect.Width;
                // The height leaves room for the taskbar. For example, a 1920x1080 screen with a
                // TaskbarHeight of 40 gives a 1920x1040 window at 0,0.
                this.Height = rect.Height - App.TaskbarHeight;
                this.Top = 0;
                this.Left = 0;

                Trace.WriteLine("AdjustSizeOnStartup read Screen and Monitor data: " + this.Top.ToString() + "x" + this.Left.ToString() + "x" + this.Width.ToString() + "x" + this.Height.ToString(), AppComponents.ChameleonWindowView);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("AdjustSizeOnStartup failed to read Screen and Monitor data: " + ex.Message, AppComponents.ChameleonWindowView, Level.Error);
            }
        }

        internal void AdjustSize(int width, int height)
        {
            // Unlike AdjustSizeOnStartup, no taskbar height is subtracted here, because the size
            // passed in is taken as final.
            this.Width = width;
            this.Height = height;
            this.Top = 0;
            this.Left = 0;
        }

        private int CalculateItemsPerPage(double height, double width)
        {
            // The header area adds the taskbar, filter, login and page indicator heights. The
            // scrollbar width is taken off the horizontal space instead.
            double taskBarArea = App.TaskbarHeight;
            double filterBar = 0;
            double loginBar = 45;
            double pageIndicator = 10;

            double scrollbar = 33;

            //need buffer from known sizes due to system UI constants (+barsystem, +magnification, +topleftcorner etc.)
            double headerarea = taskBarArea + filterBar + loginBar + pageIndicator;

            // The fixed cell size of one desktop item, in device-independent units.
            double itemwidth = 147;
            double itemheight = 122;

            // Math.Max clamps to 0 so a window smaller than the reserved areas yields 0 items
            // instead of a negative count. For example, with width 1920, height 1040 and
            // TaskbarHeight 40, the header is 95, so floor(1887/147)=12 across and
            // floor(945/122)=7 down, giving 84 items per page.
            int wholeitems_horiz = (int)Math.Floor(Math.Max(width - scrollbar, 0) / itemwidth);
            int wholeitems_vert = (int)Math.Floor(Math.Max(height - headerarea, 0) / itemheight);

            return wholeitems_horiz * wholeitems_vert;
        }
        
        //####################################################################
        //                            Main Part
        //####################################################################
        internal void ChameleonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Must run first, because CreateDictionary below reads the NavPaths that InitNav
            // fills.
            InitNav();

            combined_programs_dictionary = CreateDictionary();
            // The view model gets the combined Programs dictionary, and NavLinks then receives
            // every collected navigation path.
            _viewModel = new ViewModel.ExplorerWindowViewModel(null, combined_programs_dictionary);

            //add nav dir paths to dictionary
            foreach (string navpath in this.NavPaths)
            {
                _viewModel.NavLinks.Add(navpath);
            }

            // Binding starts only after NavLinks is filled.
            this.DataContext = _viewModel;

            //////////////////////////////////////////////////////////////////

            sys = new Model.ObservableFileSystemExplorerService();
            // Path is the user desktop, and Paths is set below to the all-users desktop directory.
            // The page size is computed from the window's actual size at load time.
            sys.Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            //begin by requesting screenheight and widtha
            sys.ItemsThatCanFit = CalculateItemsPerPage(this.ActualHeight, this.ActualWidth);

            // A 260-character buffer for the common desktop folder path.
            StringBuilder sb_desktop = new StringBuilder(260);
            Win32.SHGetSpecialFolderPathW(IntPtr.Zero, sb_desktop, CSIDL_COMMON_DESKTOPDIRECTORY, false);
            sys.Paths = new string[] { sb_desktop.ToString() };
            dirList.DataContext = sys;

            // Page indicators are refreshed on every data change from the service, in addition to
            // the explicit calls after paging and resizing.
            sys.DataChanged += sys_DataChanged;

            // The wallpaper watcher result is only logged, and loading continues either way.
            bool watcherResult = WallpaperImage.SetImageWatcher();
            if (watcherResult)
            {
                Trace.WriteLine("ChameleonWindow_Loaded succeeded to set Image Watcher", AppComponents.ChameleonWindowView);
            }
            else
            {
                Trace.WriteLine("ChameleonWindow_Loaded failed to set Image Watcher", AppComponents.ChameleonWindowView);
            }

            // The first refresh runs after sys exists and its page size is set, since
            // UpdatePageIndicators dereferences sys.
            UpdatePageIndicators();

            dirList.Items.SortDescriptions.Clear();
            // A descending sort on the folder flag puts folders before files, because true sorts
            // after false. Names then sort alphabetically within each group.
            dirList.Items.SortDescriptions.Add(new SortDescription("DirInfo.IsFolder", ListSortDirection.Descending));
            dirList.Items.SortDescriptions.Add(new SortDescription("DirInfo.DisplayName", ListSortDirection.Ascending));

            SetupSortDescriptions();

            Trace.WriteLine("ChameleonWindow_Loaded succeessfully finished.", AppComponents.ChameleonWindowView);
        }

        //bug fix for sorting
        private void SetupSortDescriptions()
        {
            // Sorting false before true lists files ahead of folders in the start menu list. This
            // is re-applied after each label click and back step, and replaced by a date sort when
            // the recent views are shown.
            DLV.Items.SortDescriptions.Clear();
            DLV.Items.SortDescriptions.Add(new SortDescription("IsFolder", ListSortDirection.Ascending));
            DLV.Items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }

        private Dictionary<string, string[]> CreateDictionary()
        {
            // Keys are folder paths and values are the set of folders shown together.
            // Dictionary.Add throws on a repeated key, so every key added below must be distinct.
            Dictionary<string, string[]> dict = new Dictionary<string, string[]>();

            //user programs directory
            StringBuilder sb_user = new StringBuilder(260);
            // The user Programs folder is resolved into a 260-character buffer.
            Win32.SHGetSpecialFolderPathW(IntPtr.Zero, sb_user, CSIDL_PROGRAMS, false);

            //commmon start menu directory
            StringBuilder sb_common = new StringBuilder(260);
            Win32.SHGetSpecialFolderPathW(IntPtr.Zero, sb_common, CSIDL_COMMON_PROGRAMS, false);

            //paths user and common (parent multiple)
            string[] combined_programs = new string[] { sb_user.ToString(), sb_common.ToString() };
            // One shared array instance is used as the value for every parent entry.
            string[] nullpath_arr = new string[] { NULLPATH };

            // Add root (parent multiple)
            dict.Add(sb_user.ToString(), combined_programs);
            dict.Add(sb_common.ToString(), combined_programs);

            //remove the last slash to capture the parent directories...

            string user_parent = Path.GetDirectoryName(sb_user.ToString());
            // The parents of the two Programs roots map to the marker array. Because Add throws on
            // duplicates, these two parents must differ from each other and from the roots.
            string common_parent = Path.GetDirectoryName(sb_common.ToString());
            dict.Add(user_parent, nullpath_arr);
            dict.Add(common_parent, nullpath_arr);

            // Recurses through subfolders that exist under both Programs roots.
            AddDictSubdirs(dict, sb_user.ToString(), sb_common.ToString());

            foreach (string _navpath in NavPaths)
            {
                string parent_path = Path.GetDirectoryName(_navpath);
                // Adds the parent of each navigation path with the marker, unless that parent is
                // already a key or is itself a nav path. A root path has a null parent and is
                // skipped.
                if (parent_path != null && !dict.ContainsKey(parent_path) && !NavPaths.Contains(parent_path))
                {
                    dict.Add(parent_path, nullpath_arr);
                }
            }
             
            return dict;
        }

        private void AddDictSubdirs(Dictionary<string, string[]> dict, string path1, string path2)
        {
            // Both roots must be non-null. Only path1 is enumerated, so folders that exist only
            // under path2 get no entry.
            if (path1 != null && path2 != null)
            {
                if (Directory.Exists(path1))
                {
                    string[] directories = Directory.GetDirectories(path1);
                    string next_subdir;
                    string next_subdir2;
                    string[] directories_arr;
                    foreach (var directory in directories)
                    {
                        // Rebuilds the subfolder under each root from the last path segment. For
                        // example, a folder named Accessories becomes path1\Accessories and
                        // path2\Accessories.
                        next_subdir = path1 + Path.DirectorySeparatorChar + Path.GetFileName(directory);
                        next_subdir2 = path2 + Path.DirectorySeparatorChar + Path.GetFileName(directory);

                        // Only names that exist under both roots are paired and recursed into.
                        if (next_subdir != null && next_subdir2 != null && Directory.Exists(next_subdir) && Directory.Exists(next_subdir2))
                        {
                            // Both paired paths map to the same array, as with the two roots, so
                            // either one opens the merged view.
                            directories_arr = new string[] { next_subdir , next_subdir2 };

                            dict.Add(next_subdir, directories_arr);
                            dict.Add(next_subdir2, directories_arr);

                            AddDictSubdirs(dict, next_subdir, next_subdir2);
                        }
                    }
                }
            }
        }

        void sys_DataChanged(object sender, EventArgs e)
        {
            // Runs whenever the file system service reports new data, so the dots and labels
            // follow the current page.
            UpdatePageIndicators();
        }

        private void UpdatePageIndicators()
        {
            
            // Each element is shown or collapsed by the matching flag on the service. Page1 and
            // Page2 have no visibility flag and are only restyled below.
            PageIndicatorPanel.Visibility = BoolToVisConv(sys.ShowPageIndicators);
            GraphicalPageIndicator.Visibility = BoolToVisConv(sys.ShowGraphicalPageIndicators);
            TextPageIndicator.Visibility = BoolToVisConv(sys.ShowTextPageIndicators);
            
            Page3.Visibility = BoolToVisConv(this.sys.ShowPage3);
            Page4.Visibility = BoolToVisConv(this.sys.ShowPage4);
            Page5.Visibility = BoolToVisConv(this.sys.ShowPage5);
            Page6.Visibility = BoolToVisConv(this.sys.ShowPage6);
            Page7.Visibility = BoolToVisConv(this.sys.ShowPage7);
            Page8.Visibility = BoolToVisConv(this.sys.ShowPage8);

            // Each of the eight dots is restyled on every refresh, so whichever dot was selected
            // before goes back to the unselected look.
            UpdateEllipseStyle(Page1, sys.Page1Selected);
            UpdateEllipseStyle(Page2, sys.Page2Selected);
            UpdateEllipseStyle(Page3, sys.Page3Selected);
            UpdateEllipseStyle(Page4, sys.Page4Selected);
            UpdateEllipseStyle(Page5, sys.Page5Selected);
            UpdateEllipseStyle(Page6, sys.Page6Selected);
            UpdateEllipseStyle(Page7, sys.Page7Selected);
            UpdateEllipseStyle(Page8, sys.Page8Selected);
            
            // The labels show the current page number and page total as provided by the service.
            CurPageLabel.Content = sys.DisplayCurrentPage;
            TotPageLabel.Content = sys.TotalPages;
        }

        private void UpdateEllipseStyle(System.Windows.Shapes.Ellipse ell, bool selected)
        {
            if (selected)
            {
                // An 8-unit dot with a margin of 3 takes 14 units. The unselected 6-unit dot with
                // a margin of 4 also takes 14, so the row width stays the same when the selection
                // moves.
                ell.SetValue(HeightProperty, 8.0);
                ell.SetValue(WidthProperty, 8.0);

                ell.SetValue(MarginProperty, new Thickness(3.0));
                ell.SetValue(System.Windows.Shapes.Shape.FillProperty, new SolidColorBrush(Colors.White));
                ell.SetValue(OpacityProperty, 1.0);
            }
            else
            {
                ell.SetValue(HeightProperty, 6.0);
                ell.SetValue(WidthProperty, 6.0);
                ell.SetValue(MarginProperty, new Thickness(4));
                // Unselected dots are a grey brush parsed from a hex string, at half opacity.
                ell.SetValue(System.Windows.Shapes.Shape.FillProperty, new SolidColorBrush(((Color)ColorConverter.ConvertFromString("#7F7F7F"))));
                ell.SetValue(OpacityProperty, 0.5);
            }
        }

        private Visibility BoolToVisConv(bool b)
        {
            // Collapsed rather than Hidden, so a hidden element takes up no layout space.
            if (!b) return Visibility.Collapsed;
            return Visibility.Visible;

        }

        private void InitNav()
        {
            StringBuilder sb_common = new StringBuilder(260);
            // The All Programs link points to the Programs folder under the common start menu.
            Win32.SHGetSpecialFolderPathW(IntPtr.Zero, sb_common, CSIDL_COMMON_STARTMENU, false);

            ImageSource appsIcon = null, docsIcon = null, picsIcon = null, recentIcon = null;
            try
            {
                // The four icon loads run in order inside one try. If one throws, it and the ones
                // after it stay null, and the links are still built without icons.
                appsIcon = NativeMethods.DoLnkIconLoad(sb_common.ToString() + Path.DirectorySeparatorChar + "Programs");
                docsIcon = NativeMethods.DoLnkIconLoad(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                picsIcon = NativeMethods.DoLnkIconLoad(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                recentIcon = NativeMethods.DoLnkIconLoad(Environment.GetFolderPath(Environment.SpecialFolder.Recent));
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error loading start menu icons: {0}", e.Message), AppComponents.ChameleonWindowView, Level.Error);
            }

            //dynamic navigation
            if (App.appsPolicy == 0) navApps.Content = new NavObj() { NavIcon = appsIcon, NavLabel = "All Programs", NavPath = sb_common.ToString() + Path.DirectorySeparatorChar + "Programs" };
            navDocs.Content = new NavObj() { NavIcon = docsIcon, NavLabel = "My Documents", NavPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) };
            navPics.Content = new NavObj() { NavIcon = picsIcon, NavLabel = "My Pictures", NavPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) };
            navRecent.Content = new NavObj() { NavIcon = recentIcon, NavLabel = "Recent Items", NavPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent) };
            // Collects each label's NavPath and attaches the click handler. A label whose content
            // is not a NavObj throws on the cast, so it gets neither a path nor a handler.
            foreach (Label l in NavPanel.Children)
            {
                try
                {
                    this.NavPaths.Add(((NavObj)l.Content).NavPath);
                    l.MouseDown += bNav_Click;
                }
                catch (Exception)
                {/* do nothing */}
            }
        }

        private void dirList_KeyDown(object sender, KeyEventArgs e)
        {

        }
        
        private void label_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // A DirInfo context comes from the start menu list. The ObservableDirInfo branch below
            // handles items in the desktop grid.
            if (((FrameworkElement)sender).DataContext is ViewModel.DirInfo)
            {
                ViewModel.DirInfo d = ((FrameworkElement)sender).DataContext as ViewModel.DirInfo;


                // A .library-ms file is opened by building a temporary dictionary over its
                // locations instead of opening the file itself.
                if (d.Ext == ".library-ms")
                {
                    Dictionary<string, string[]> dict = new Dictionary<string, string[]>();

                   
                    FileInfo fi = new FileInfo(d.Path);
                    bool foundLocation = false;
                    string firstLocation = null;

                    string parent = System.IO.Path.GetDirectoryName(d.Path);
                    string[] parent_arr = new string[] { parent };
                    string[] subpathArrayEmpty = new string[] { NULLPATH };
                                            
                    // The grandparent of the library file maps to the marker, so going upward
                    // stops there.
                    dict.Add(Path.GetDirectoryName(parent), subpathArrayEmpty); // parent folder hierarchy
                    


                    // For each location, its own path maps to the strings of all the library's
                    // locations, and its parent folder maps to the folder holding the library
                    // file. Add throws if two locations share a key.
                    foreach (FileInfo loc in LibraryHelper.GetLibraryPaths(fi))
                    {
                        if (loc.FullName != null)
                        {
                            dict.Add(loc.FullName, LibraryHelper.GetLibraryPathStrings(fi).ToArray());
                        }

                        if (loc.DirectoryName != null)
                        {
                            dict.Add(loc.DirectoryName, parent_arr);    // subfolder hierarchy
                        }

                        if (!foundLocation) { foundLocation = true; }

                        // The first location found is the folder opened.
                        if (firstLocation == null)
                        {
                            firstLocation = loc.FullName;
                        }
                    }

                    if (foundLocation)
                    {
                        // The current offset is pushed before navigating so the back button can
                        // return to it.
                        this.scrollbarOffsets.Push(this.vertOffset);
                        this._viewModel.DirViewVM.UpdateDictionary(dict);

                        // The dictionary is replaced before GoToDirectory so the new folder is
                        // resolved against the library's locations.
                        this._viewModel.DirViewVM.GoToDirectory(firstLocation);
                        this._viewModel.DirViewVM.CurrentItem = d;
                    }
                    else
                    {
                        // A library with no locations only shows a warning. The early return also
                        // skips the scroll and sort resets below.
                        System.Windows.MessageBox.Show("Empty library " + d.Name, "Warning: Empty Library", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                else
                {
                    // Items that are not folders close the start menu and are opened. Folders keep
                    // the menu open and push the current offset for back navigation.
                    Boolean isFolder = d.IsFolder;
                    // CurrentItem must be set before OpenCurrentObject, which acts on it.
                    this._viewModel.DirViewVM.CurrentItem = d;
                    if (!isFolder)
                    {
                        // Opening a file closes the start menu, which also empties the offset
                        // stack.
                        ToggleStartVisibility();
                    }
                    else
                    {

                        this.scrollbarOffsets.Push(this.vertOffset);
                    }

                    this._viewModel.DirViewVM.OpenCurrentObject();
                }

                // After any navigation both lists go back to the top and the start menu sort is
                // applied again.
                ScrollToTopAllScrollbars();
                SetupSortDescriptions();
            }
            else if (((FrameworkElement)sender).DataContext is Model.ObservableDirInfo)
            {
                // Desktop grid items carry a DirInfo inside the observable wrapper.
                ViewModel.DirInfo d = ((Model.ObservableDirInfo)((FrameworkElement)sender).DataContext).DirInfo;
                // Check to see if we are looking at a pinned item which needs to be started as an app
                if (d.DirType == (int)ViewModel.DirInfo.DirInfoType.ProgramShortcut)
                {
                    // Program shortcuts are launched directly. Any other desktop item opens in the
                    // modal window in desktop mode.
                    this._viewModel.DirViewVM.CurrentItem = d;
                    this._viewModel.DirViewVM.OpenCurrentObject();
                }
                else
                {
                    ShowModal(d, true);
                }

            }

            // Handle the event else it will trigger again
            e.Handled = true;
        }

        private void label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks are swallowed here so they do not reach parent elements.
            e.Handled = true;
        }

        // We no longer show any type of MessageBox if the item is right clicked.  We also don't need
        // to write a trace message since the UI is just clicking on all controls even if they don't
        // trigger an event.
        private void label_RightMouseClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void dirList_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Since this event is NOT BEING HANDLED, any scrolling to the dirList will fall
            // thru to the dirView (Start Menu) which will cause [possibly unwanted] scrolling to occur
            // to the StartMenuScroll
        }

        private void WinLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Windows logo and the start button both toggle the menu the same way.
            ToggleStartVisibility();
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleStartVisibility();

        }

        private void ToggleStartVisibility()
        {
            // Check to see if the Start Menu is currently visible
            StartMenu.Visibility = StartMenu.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;

            // Clear the current directory
            this._viewModel.CurrentDirectory = null;

            // After we navigate the start menu make sure to reset the scroll view to top
            // otherwise the list may still stay scrolled down from a previous action.
            // Scroll both lists
            ScrollToTopAllScrollbars();

            // Clear back list
            this.scrollbarOffsets.Clear();
        }

        private void PrevPage_Click(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled so the click does not also reach the ContentGrid preview
            // handlers' targets.
            e.Handled = true;
            PrevPage();
        }

        private void NextPage_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            NextPage();
        }

        private void PrevPageClick_Handler(object sender, RoutedEventArgs e)
        {
            PrevPage();
        }

        private void NextPageClick_Handler(object sender, RoutedEventArgs e)
        {
            NextPage();
        }

        internal void PrevPage()
        {
            // Indicators are refreshed right after paging so the dots and labels match the new
            // page.
            this.sys.GoToPrevPage();
            UpdatePageIndicators();
        }

        internal void NextPage()
        {
            this.sys.GoToNextPage();
            UpdatePageIndicators();
        }

        private void SearchGotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void SearchLostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void DeleteSearchText(object sender, MouseButtonEventArgs e)
        {

        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // The parent is opened first. An empty stack gives offset 0, so the list scrolls to
            // the top.
            this._viewModel.DirViewVM.OpenParentObject();
            double prev_offset = this.scrollbarOffsets.Count > 0 ? this.scrollbarOffsets.Pop() : 0;
            
            // Both viewers get the same offset, because vertOffset records whichever viewer
            // scrolled last.
            this.StartMenuScroll.ScrollToVerticalOffset(prev_offset);
            this.StartMenuContentScroll.ScrollToVerticalOffset(prev_offset);
            SetupSortDescriptions();
        }

        private void bNav_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Label)
            {
                NavObj navStruct = (NavObj)((Label)sender).Content;
                if (navStruct != null && !string.IsNullOrEmpty(navStruct.NavPath))
                {
                    //detect if applications navlink clicked, expose common+user programs if policy permits:
                    if (sender == navApps)
                    {
                        // Change the dictionary traverse set
                        this._viewModel.DirViewVM.UpdateDictionary(combined_programs_dictionary, false);
                    }
                    else
                    {                        
                        // For other links, the link's parent maps to the marker so going up stops
                        // one level above the link. A root path has no parent, and the current
                        // dictionary is then left as it is.
                        Dictionary<string, string[]> dict = new Dictionary<string, string[]>();
                        string[] subpathArray = new string[] { NULLPATH }; // prevent further parent traverse
                        string parent = System.IO.Path.GetDirectoryName(navStruct.NavPath);

                        if (!String.IsNullOrEmpty(parent))
                        {                            
                            dict.Add(parent, subpathArray);
                            this._viewModel.DirViewVM.UpdateDictionary(dict, false);                            
                        }
                    }
                    // The current offset is saved before going to the link's folder, for the back
                    // button.
                    this.scrollbarOffsets.Push(this.vertOffset);
                    this._viewModel.DirViewVM.GoToDirectory(navStruct.NavPath);
                }

                // This check runs even when the link's path is empty. The recent view is switched
                // to documents, newest first.
                if (sender == navRecent)
                {
                    _viewModel.RecentState = ViewModel.ExplorerWindowViewModel.RecentType.Documents;

                    //bug fix for sorting
                    DLV.Items.SortDescriptions.Clear();
                    DLV.Items.SortDescriptions.Add(new SortDescription("LastWriteTime", ListSortDirection.Descending));
                }
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // If WINDIR is unset, nothing is launched.
            string windows_path = Environment.GetEnvironmentVariable("WINDIR");

            if (windows_path != null)
            {
                var psi = new System.Diagnostics.ProcessStartInfo(windows_path + "\\explorer.exe");
                // The shell namespace argument is passed to explorer.exe as given, and the window
                // opens maximized.
                psi.Arguments = "shell:::{2559a1f1-21d7-11d4-bdaf-00c04f60b9f0}";
                psi.UseShellExecute = true;
                psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
                System.Diagnostics.Process.Start(psi);
            }
        }
        
        private void SwitcherButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            App.Switch();
        }

        //needed due to visual displacement of items when scrolling with inertia due to scrollview children event route not bubbling to parent (taken care of there)
        private void StartMenuScroll_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true registers the handler for wheel events even when the list already
            // marked them handled, so the outer viewer still scrolls.
            this.Pinned.AddHandler(FrameworkElement.MouseWheelEvent, new RoutedEventHandler(Pinned_MouseWheel), true);
        }

        //needed due to visual displacement of items when scrolling with inertia due to scrollview children event route not bubbling to parent (taken care of there)
        private void StartMenuContentScroll_Loaded(object sender, RoutedEventArgs e)
        {
            this.DLV.AddHandler(FrameworkElement.MouseWheelEvent, new RoutedEventHandler(DLV_MouseWheel), true);
        }

        //manually scroll horizontal scroll
        void Pinned_MouseWheel(object sender, RoutedEventArgs e)
        {
            // The cast holds because this handler is registered only for MouseWheelEvent.
            // Subtracting the delta means an upward notch (+120) lowers the offset by 120 and
            // scrolls up.
            MouseWheelEventArgs wheelArgs = (MouseWheelEventArgs)e;
            double delta = wheelArgs.Delta;
            var verticalOffset = this.StartMenuScroll.VerticalOffset;
            this.StartMenuScroll.ScrollToVerticalOffset(verticalOffset - delta);
        }

        //manually scroll contents vertical scroll
        void DLV_MouseWheel(object sender, RoutedEventArgs e)
        {
            // Same rule as Pinned_MouseWheel, applied to the content viewer.
            MouseWheelEventArgs wheelArgs = (MouseWheelEventArgs)e;
            double delta = wheelArgs.Delta;
            var verticalOffset = this.StartMenuContentScroll.VerticalOffset;
            this.StartMenuContentScroll.ScrollToVerticalOffset(verticalOffset - delta);
        }

        private void ShowModal(ViewModel.DirInfo di, bool desktopMode)
        {
            // The modal is created with this window. ShowDialog blocks this handler until the
            // modal closes.
            ChameleonModal cm = new ChameleonModal(this);
            cm.OpenWithPath(di, desktopMode);
            cm.BringIntoView();
            cm.ShowDialog();
        }

        private void RecentDocsLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.RecentState = ViewModel.ExplorerWindowViewModel.RecentType.Documents;

            //bug fix for sorting (hate this code!)
            DLV.Items.SortDescriptions.Clear();
            // Recent documents are listed newest first by last write time.
            DLV.Items.SortDescriptions.Add(new SortDescription("LastWriteTime", ListSortDirection.Descending));
        }

        private void RecentAppsLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Recent programs get no sort description, so they keep the order of the source
            // collection.
            _viewModel.RecentState = ViewModel.ExplorerWindowViewModel.RecentType.Programs;

            //bug fix for sorting (hate this code!)
            DLV.Items.SortDescriptions.Clear();
        }

        private void ChameleonWindowName_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource mainWindowPresentationSource = (HwndSource)PresentationSource.FromVisual(this);
            // Routes this window's native messages through WndProc.
            mainWindowPresentationSource.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // 0x0024 is WM_GETMINMAXINFO. Only this message is marked handled, and every
                // message returns 0.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
                default:
                    break;
            }

            return (IntPtr)0;
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // The struct is copied out of lParam, changed, and written back at the end. Without
            // StructureToPtr the changes would not reach Windows.
            Win32.MINMAXINFO mmi = (Win32.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Win32.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000001;
            // With MONITOR_DEFAULTTONEAREST the monitor nearest the window is used. If it returns
            // zero anyway, the struct is written back unchanged.
            IntPtr monitor = Win32.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hwnd);
                System.Drawing.Rectangle workingArea = screen.WorkingArea;
                System.Drawing.Rectangle monitorArea = screen.Bounds;
                // Maximizing puts the window at the top-left of its monitor.
                mmi.ptMaxPosition.X = 0;
                mmi.ptMaxPosition.Y = 0;

                mmi.ptMaxSize.X = System.Math.Abs(monitorArea.Width);
                // The maximized height leaves room for the taskbar. For example, a 1080-high
                // monitor with TaskbarHeight 40 gives 1040. Abs keeps both values non-negative.
                mmi.ptMaxSize.Y = System.Math.Abs(monitorArea.Height - App.TaskbarHeight);

                Trace.WriteLine(string.Format(
                    "Coordinates:{0},{1},{2},{3} ",
                    mmi.ptMaxPosition.X, mmi.ptMaxPosition.Y, mmi.ptMaxSize.X, mmi.ptMaxSize.Y), AppComponents.ChameleonWindowView);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        private void MyComputerButton_Click(object sender, RoutedEventArgs e)
        {
            // Close the start menu
            this.ToggleStartVisibility();

            // No Launch Directory, opens as project
            this.ShowModal(null, false);
        }

        private void LogOffButton_Click(object sender, RoutedEventArgs e)
        {
            // Close the start menu
            this.ToggleStartVisibility();

            bool bFailure = false;
            // OS_ANYSERVER is the value passed to IsOS to tell server systems from client systems.
            const int OS_ANYSERVER = 29;

            // The menu toggle above runs even if the user then answers No.
            if (MessageBox.Show("Are you sure you want to log off?", "Log off", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (Win32.IsOS(OS_ANYSERVER))
                {
                    Trace.WriteLine("Performing disconnect on server OS", AppComponents.ChameleonWindowView);

                    // On a server system the session is disconnected by running tsdiscon.exe
                    // hidden. A missing file or a start failure sets bFailure.
                    string tsdisconexepath = @"C:\Windows\system32\tsdiscon.exe";

                    if (File.Exists(tsdisconexepath))
                    {
                        try
                        {
                            var psi = new System.Diagnostics.ProcessStartInfo(tsdisconexepath);
                            psi.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                            System.Diagnostics.Process.Start(psi);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Unable to start tsdiscon.exe process to perform server logoff operation: " + ex.Message, AppComponents.ChameleonWindowView, Level.Error);
                            bFailure = true;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Could not find tsdiscon.exe to perform server logoff operation", AppComponents.ChameleonWindowView, Level.Error);
                        bFailure = true;
                    }
                }
                else
                {
                    Trace.WriteLine("Performing disconnect on client OS", AppComponents.ChameleonWindowView);

                    // On a client system a named global event is opened with modify rights and
                    // signalled.
                    IntPtr hEvent = Win32.OpenEvent(Win32.EVENT_MODIFY_STATE, false, "Global\\PicaDisconnectEvent");

                    if (hEvent != IntPtr.Zero)
                    {
                        if (Win32.SetEvent(hEvent))
                        {
                            // The Windows taskbar is restored only when the event was set.
                            App.UnhideWindowsTaskbar();
                        }
                        else
                        {
                            Trace.WriteLine("Error setting event for client logoff operation", AppComponents.ChameleonWindowView, Level.Error);
                            bFailure = true;
                        }

                        // The handle is closed whether or not SetEvent succeeded.
                        Win32.CloseHandle(hEvent);
                    }
                    else
                    {
                        Trace.WriteLine("Error creating event for client logoff operation", AppComponents.ChameleonWindowView, Level.Error);
                        bFailure = true;
                    }
                }

                // Every failing path above leads to this single error message.
                if (bFailure)
                {
                    MessageBox.Show("There was a problem logging off.  Please contact the help desk for assistance.", 
                        "Unable to log off", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ContentGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // As a tunnelling handler it runs before any child sees the click. While the menu is
            // open, a click on the content closes the menu and is swallowed, so no desktop item is
            // activated.
            if (StartMenu.Visibility == Visibility.Visible)
            {
                ToggleStartVisibility();
                e.Handled = true;
            }
        }

        private void ContentGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (StartMenu.Visibility == Visibility.Visible)
            {
                // While the menu is open, every key is consumed here so nothing under the content
                // grid receives it.
                e.Handled = true;
            }
            else
            {
                // Left and Right change pages. Up and Down are consumed so no descendant receives
                // them.
                if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    PrevPage();
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;

                    NextPage();
                }
                else if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    e.Handled = true;
                }
            }
        }

        private void StartMenuTitleText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Scroll both lists
            ScrollToTopAllScrollbars();
        }

        private void ScrollToTopAllScrollbars()
        {
            // Both viewers are reset together, since they share the single vertOffset field.
            StartMenuScroll.ScrollToTop();
            StartMenuContentScroll.ScrollToTop();
        }

        internal BitmapSource BmpFileToSource(string file)
        {
            BitmapSource rtnBitMap = null;
            // Only .jpg, .jpeg, .png and .bmp files are decoded, matched case-insensitively. Any
            // other extension returns null.
            string fileExt = System.IO.Path.GetExtension(file).ToLower();
            if (((fileExt == ".jpg") || (fileExt == ".jpeg")
                || (fileExt == ".png") || (fileExt == ".bmp")))
            {
                try
                {
                    using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        BitmapDecoder decoder = null;
                        if ((fileExt == ".jpg") || (fileExt == ".jpeg"))
                        {
                            // OnLoad reads the whole image before the using block closes the
                            // stream, so the bitmap stays valid and the file is not held open.
                            decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        }
                        else if (fileExt == ".png")
                        {
                            decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        }
                        else if (fileExt == ".bmp")
                        {
                            decoder = new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        }
                        if ((decoder != null) && (decoder.Frames != null) && (decoder.Frames.Count > 0))
                        {
                            // Only the first frame is returned. A decoder with no frames leaves
                            // the result null.
                            rtnBitMap = decoder.Frames[0];
                        }
                    }
                }
                catch (Exception ex) // just in case file is corrupt...
                {
                    // A read or decode failure is logged, and null is returned.
                    Trace.WriteLine(string.Format("Error in BmpFileToSource: {0}", ex.Message), AppComponents.ChameleonWindowView, Level.Error);
                }
            }
            return rtnBitMap;
        }

        internal ImageBrush GetImageFromURI(string uri)
        {
            var brush = new ImageBrush();
            // The brush is returned even when decoding gave null, so it then paints nothing.
            brush.ImageSource = BmpFileToSource(uri);
            return brush;
        }
        
        internal void UpdateWallpaper()
        {
            System.Threading.Thread.Sleep(50); //We delay here to allow the explorer window to set all of the wallpaper setting (WallpaperStyle/TileWallpaper types)
                                               //    before we grab the settings.  Since we get a RegistryModified event that then calls UpdateWallpaper()
                                               //    just before the Explorer is done updating

            string wallpaperPath = WallpaperImage.WallpaperPathFromReg();
            // Refreshes the tile and style values read through WallpaperImage below.
            WallpaperImage.GetWallpaperMode();

            // Without a usable wallpaper file the else branch clears the grid to transparent.
            if ((wallpaperPath != "") && (File.Exists(wallpaperPath)))
            {
                ImageBrush brush = new ImageBrush();
                brush.ImageSource = BmpFileToSource(wallpaperPath);


                if (WallpaperImage.TileWallpaper == 1)
                {
                    brush.Stretch = Stretch.None;
                    brush.TileMode = TileMode.Tile;
                    brush.ViewportUnits = BrushMappingMode.Absolute;
                    if (brush.ImageSource != null)
                    {
                        // Tiling at the image's own pixel size needs an absolute viewport. If
                        // decoding failed the viewport is left unset.
                        brush.Viewport = new Rect(0, 0, brush.ImageSource.Width, brush.ImageSource.Height);
                    }
                }
                else
                {
                    brush.TileMode = TileMode.None;
                    // Style 10 maps to UniformToFill, 6 to Uniform, 2 and 1 to Fill, 0 to None,
                    // and any other value to Fill.
                    switch (WallpaperImage.WallpaperStyle){
                        case 10:
                            brush.Stretch = Stretch.UniformToFill;
                            break;
                        case 6:
                            brush.Stretch = Stretch.Uniform;
                            break;
                        case 2:
                            brush.Stretch = Stretch.Fill; break;
                        case 0:
                            brush.Stretch = Stretch.None; break;
                        case 1:
                             /* Fall through */
                        default:
                            brush.Stretch = Stretch.Fill; break;
                    }
                }
                // Freezing makes the brush read-only, which lets the dispatcher thread use a brush
                // built on this thread.
                brush.Freeze();

                // The UI changes are queued on App.cham's dispatcher, so this method can be called
                // from a thread other than the UI thread.
                App.cham.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        // The window background takes the system color, and the wallpaper brush is
                        // drawn on the main grid over it.
                        this.ChameleonWindowName.Background = RegistryHelper.GetSystemColor();
                        this.MainGrid.Background = brush;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Update Wallpaper has failed: " + e.Message, AppComponents.ChameleonWindowView, Level.Error);
                    }
                }));
            }
            else
            {
                App.cham.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        // Making the grid transparent lets the system color set on the window show
                        // through.
                        this.MainGrid.Background = new SolidColorBrush(Colors.Transparent);
                        this.ChameleonWindowName.Background = RegistryHelper.GetSystemColor();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Update Wallpaper has failed: " + e.Message, AppComponents.ChameleonWindowView, Level.Error);
                    }
                }));
            }
        }

        /// <summary>
        /// Holds the last vertical offset reported by either start menu viewer. Navigation code
        /// pushes this value as the point to return to.
        /// </summary>
        double vertOffset = 0;
        private void StartMenuScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            vertOffset = e.VerticalOffset;
        }

        private void StartMenuContentScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            vertOffset = e.VerticalOffset;
        }


     
    }
}
