using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {

    /// <summary>
    /// SimpleAllowProhibitView provides a simple UI for configuring a group policy element that has a value of type PolicyState, with constants for Allowed and Prohibited.
    /// </summary>
	public partial class SimpleAllowProhibitView : UserControl {
        
        /// <summary>
        /// Initializes a new instance of the SimpleAllowProhibitView class.
        /// </summary>
        /// <param name="viewModel">The instance of SimpleAllowProhibitViewModel that will provide the data for display.</param>
        public SimpleAllowProhibitView(SimpleAllowProhibitViewModel viewModel) {
            InitializeComponent();

            // Read-only display of the same view model the edit control uses, so both show one
            // state object.
            DataContext = viewModel;
        }
    }
}
