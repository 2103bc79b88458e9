namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// <see cref="ViewWindow"/> implementation: serves as the main hosting window
    /// for views and regions being displayed within the MVP application architecture.
    /// </summary>
    public partial class MainWindow :
        Obrotro.GarbeVio.Tools.PresentationModel.View.ViewWindow
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindow()
            : base()
        {
            // Must run before a view is set, because it creates _grid, which OnViewInitialized
            // adds the view to. The view held in DataContext must be a UIElement, or that cast
            // throws.
            InitializeComponent();
        }

        /// <summary>
        /// Handle view initialization. This event is
        /// raised when the view is set in the window.
        /// </summary>
        protected override void OnViewInitialized()
        {
            // Perform the base implementation of this method first.
            base.OnViewInitialized();

            // Adds the current view to the layout grid.
            _grid.Children.Add((UIElement)this.DataContext);
        }
    }
}
