using System;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;

namespace FileExplorer.Framework
{
    /// <summary>
    /// The user's desktop wallpaper settings (HKCU\Control Panel\Desktop) and the watch on them that
    /// redraws the shell window's background when they change.
    /// </summary>
    public static class WallpaperImage
    {
        const string DesktopKey = @"HKEY_CURRENT_USER\Control Panel\Desktop";

        static ManagementEventWatcher watcher;

        /// <summary>Registry WallpaperStyle: 0 centre, 2 stretch, 6 fit, 10 fill.</summary>
        public static int WallpaperStyle;

        /// <summary>Registry TileWallpaper: 1 tiles the image.</summary>
        public static int TileWallpaper;

        public static string WallpaperPathFromReg()
        {
            return Registry.GetValue(DesktopKey, "Wallpaper", "") as string ?? "";
        }

        public static void GetWallpaperMode()
        {
            WallpaperStyle = ReadNumber("WallpaperStyle");
            TileWallpaper = ReadNumber("TileWallpaper");
        }

        static int ReadNumber(string name)
        {
            int value;
            int.TryParse(Convert.ToString(Registry.GetValue(DesktopKey, name, "0")), out value);
            return value;
        }

        /// <summary>
        /// Draws the wallpaper once, then watches the user's desktop key (through WMI, which sees
        /// HKEY_CURRENT_USER under the user's SID) and redraws on each change. False if the watch could
        /// not be set.
        /// </summary>
        public static bool SetImageWatcher()
        {
            App.cham.UpdateWallpaper();
            try
            {
                string sid = WindowsIdentity.GetCurrent().User.Value;
                var query = new WqlEventQuery(string.Format(
                    @"SELECT * FROM RegistryKeyChangeEvent WHERE Hive='HKEY_USERS' AND KeyPath='{0}\\Control Panel\\Desktop'", sid));
                watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += (sender, e) => App.cham.UpdateWallpaper();
                watcher.Start();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SetImageWatcher failed: " + ex.Message, AppComponents.ChameleonWindowView, Level.Error);
                return false;
            }
        }
    }
}
