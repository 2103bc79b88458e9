using System.Windows.Input;

namespace Obrotro.GarbeVio.Tools
{
    /// <summary>
    /// The running application as its view models see it: the main window's title and cursor, and
    /// closing it.
    /// </summary>
    public interface IApplication
    {
        string Title { get; set; }

        Cursor Cursor { get; set; }

        void Close();
    }
}
