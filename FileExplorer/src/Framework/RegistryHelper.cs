using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace FileExplorer.Framework
{
    public static class RegistryHelper
    {
        /// <summary>
        /// The desktop's background colour as the user set it (HKCU\Control Panel\Colors, Background,
        /// "R G B"); the system's desktop colour if the value is missing or unreadable.
        /// </summary>
        public static Brush GetSystemColor()
        {
            string rgb = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Colors", "Background", null) as string;
            string[] parts = rgb == null ? new string[0] : rgb.Split(' ');
            byte r, g, b;
            if (parts.Length == 3 && byte.TryParse(parts[0], out r) && byte.TryParse(parts[1], out g) && byte.TryParse(parts[2], out b))
            {
                var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
                brush.Freeze();
                return brush;
            }
            return SystemColors.DesktopBrush;
        }
    }
}
