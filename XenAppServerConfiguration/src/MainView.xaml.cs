#region Using Directives

using Obrotro.GarbeVio.Tools.PresentationModel.View;

#region Bcl Markup Directives

using System.Windows;

#endregion

#endregion

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView: ViewControl
    {
        #region Constructors

        /// <summary>
        /// Constructs an instance of the MainView.
        /// </summary>
        public MainView()
        {
            // Loads the markup so the elements exist before the view initialisation callback can
            // run.
            InitializeComponent();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Invoked when the view is fully initialized.   
        /// </summary>
        /// <remarks>
        /// Base class initialization is performed first.
        /// </remarks>
        protected override void OnViewInitialized()
        {
            // The base implementation is kept first so any later view setup here runs after the
            // shared ViewControl initialisation.
            base.OnViewInitialized();
        }

        #endregion
    }
}
