using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using FileExplorer.ViewModel;

namespace FileExplorer.View
{
    /// <summary>
    /// The modal browser over the shell window: a desktop folder (Back stops at it) or the computer's
    /// drives; a file is started by the shell instead.
    /// </summary>
    public partial class ChameleonModal : Window
    {
        readonly DirViewModel dirView = new DirViewModel(null);
        bool desktopMode;

        public ChameleonModal(ChameleonWindow owner)
        {
            InitializeComponent();
            Owner = owner;
            DataContext = dirView;
        }

        public void OpenWithPath(DirInfo di, bool desktopMode)
        {
            this.desktopMode = desktopMode;
            if (di == null)
            {
                ShowComputer();
                return;
            }

            // In desktop mode the parent folder is given only NULLPATH as its content, so that
            // Back stops at the desktop folder.
            if (desktopMode && di.IsFolder)
            {
                string parent = Path.GetDirectoryName(di.Path);
                if (parent != null)
                {
                    dirView.UpdateDictionary(new Dictionary<string, string[]> { { parent, new[] { DirViewModel.NULLPATH } } }, false);
                }
            }
            dirView.CurrentItem = di;
            dirView.OpenCurrentObject();
            if (di.IsFolder)
            {
                Title = dirView.CurrentDirectory;
            }
            else
            {
                // Opening a file leaves nothing to show, so the window closes as soon as it has
                // loaded.
                Loaded += (sender, e) => Close();
            }
        }

        void ShowComputer()
        {
            dirView.Items.Clear();
            // Drives that are not ready, such as an empty optical drive, are left out.
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                dirView.Items.Add(new DirInfo(drive.RootDirectory));
            }
            Title = "Computer";
        }

        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DirInfo d = ((FrameworkElement)sender).DataContext as DirInfo;
            dirView.CurrentItem = d;
            dirView.OpenCurrentObject();
            if (d.IsFolder)
            {
                Title = dirView.CurrentDirectory;
            }
            else
            {
                Close();
            }
            // Handled stops the click from reaching the enclosing elements.
            e.Handled = true;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            dirView.OpenParentObject();
            // A null CurrentDirectory means Back has gone above the top folder. Desktop mode then
            // closes the window, and otherwise the drive list is shown.
            if (dirView.CurrentDirectory != null)
            {
                Title = dirView.CurrentDirectory;
            }
            else if (desktopMode)
            {
                Close();
            }
            else
            {
                ShowComputer();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
