using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using FileExplorer.View;

namespace FileExplorer
{
    /// <summary>
    /// The program's start: opens the shell window (App.cham) over the screen, above the Windows taskbar.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Height of the Windows taskbar, which the shell window leaves free.</summary>
        public static int TaskbarHeight;

        /// <summary>
        /// Windows' "remove All Programs from the Start menu" policy (NoStartMenuMorePrograms); 0 shows
        /// All Programs.
        /// </summary>
        public static int appsPolicy;

        public static ChameleonWindow cham;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            appsPolicy = Convert.ToInt32(Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer", "NoStartMenuMorePrograms", 0) ?? 0);

            var screen = System.Windows.Forms.Screen.PrimaryScreen;
            TaskbarHeight = screen.Bounds.Height - screen.WorkingArea.Height;

            cham = new ChameleonWindow();
            MainWindow = cham;
            cham.Show();
        }

        /// <summary>
        /// The switcher: Windows' window switcher, to move to another running program.
        /// </summary>
        public static void Switch()
        {
            string windows_path = Environment.GetEnvironmentVariable("WINDIR");
            if (windows_path != null)
            {
                var psi = new ProcessStartInfo(Path.Combine(windows_path, "explorer.exe"));
                psi.Arguments = "shell:::{3080F90E-D7AD-11D9-BD98-0000947B0257}";
                psi.UseShellExecute = true;
                Process.Start(psi);
            }
        }

        /// <summary>
        /// Shows the Windows taskbar again (when the session leaves this shell).
        /// </summary>
        public static void UnhideWindowsTaskbar()
        {
            IntPtr taskbar = Win32.FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                Win32.ShowWindow(taskbar, Win32.SW_SHOW);
            }
        }
    }
}
