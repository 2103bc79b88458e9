namespace Obrotro.Windows
{
    public enum CtxMessageBoxIcon
    {
        Warning
    }

    public enum CtxMessageBoxButton
    {
        Ok
    }

    /// <summary>
    /// A message for the user, shown through IDialogHost.ShowDialog.
    /// </summary>
    public class CtxMessageBox
    {
        public string Caption { get; set; }

        public string Text { get; set; }

        public CtxMessageBoxIcon Icon { get; set; }

        public CtxMessageBoxButton Buttons { get; set; }
    }
}
