using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {

    /// <summary>
    /// SimpleBooleanView provides a simple UI for configuring a group policy element that has a value of type bool.
    /// </summary>
    public partial class SimpleBooleanView : UserControl {

        /// <summary>
        /// Initializes a new instance of the SimpleBooleanView class.
        /// </summary>
        /// <param name="viewModel">The instance of SimpleBooleanViewModel that will provide the data for display.</param>
        public SimpleBooleanView(SimpleBooleanViewModel viewModel) {
            InitializeComponent();

            // Read-only display bound to the same view model as the edit control.
            DataContext = viewModel;
        }
    }
}
