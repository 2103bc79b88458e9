using System.Windows;

namespace Obrotro.GarbeVio.Tools
{
    /// <summary>
    /// Shows a message to the user and returns the button that closed it.
    /// </summary>
    public interface IMessageBox
    {
        MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon);
    }

    /// <summary>
    /// The Windows message box, owned by the application's main window when there is one.
    /// </summary>
    public sealed class SystemMessageBox : IMessageBox
    {
        public MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var owner = Application.Current != null ? Application.Current.MainWindow : null;
            return owner != null
                       ? MessageBox.Show(owner, text, caption, button, icon)
                       : MessageBox.Show(text, caption, button, icon);
        }
    }
}
