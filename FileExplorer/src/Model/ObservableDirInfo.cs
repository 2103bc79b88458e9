using FileExplorer.ViewModel;

namespace FileExplorer.Model
{
    /// <summary>
    /// A desktop item as the desktop list shows it.
    /// </summary>
    public class ObservableDirInfo
    {
        public ObservableDirInfo(DirInfo dirInfo)
        {
            DirInfo = dirInfo;
        }

        public DirInfo DirInfo { get; private set; }
    }
}
