namespace Obrotro.Windows
{
    /// <summary>
    /// Shows a dialog (such as a CtxMessageBox) over the editor that hosts a view; the hosting
    /// program hands it in.
    /// </summary>
    public interface IDialogHost
    {
        bool? ShowDialog(object dialog);
    }
}
