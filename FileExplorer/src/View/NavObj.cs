using System.Windows.Media;

namespace FileExplorer.View
{
    /// <summary>
    /// A start-menu nav link (NavTemplate): its icon, its label and the folder it opens.
    /// </summary>
    public class NavObj
    {
        public ImageSource NavIcon { get; set; }
        public string NavLabel { get; set; }
        public string NavPath { get; set; }
    }
}
