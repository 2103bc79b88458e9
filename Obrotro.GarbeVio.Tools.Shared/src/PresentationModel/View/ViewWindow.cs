using System.Windows;

namespace Obrotro.GarbeVio.Tools.PresentationModel.View
{
    /// <summary>
    /// A window that hosts a view: setting View puts it in the window's DataContext and then calls
    /// OnViewInitialized, where the window places it in its layout.
    /// </summary>
    public class ViewWindow : Window
    {
        public object View
        {
            get { return DataContext; }
            set
            {
                DataContext = value;
                OnViewInitialized();
            }
        }

        /// <summary>
        /// Called when the view is set in the window.
        /// </summary>
        protected virtual void OnViewInitialized()
        {
        }
    }
}
