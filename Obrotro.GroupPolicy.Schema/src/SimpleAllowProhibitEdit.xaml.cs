using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {

	/// <summary>
	/// Interaction logic for SimpleAllowProhibitEdit.xaml
	/// </summary>
	public partial class SimpleAllowProhibitEdit : UserControl {

        /// <summary>
        /// Initializes a new instance of the SimpleAllowProhibitEdit class.
        /// </summary>
        /// <param name="viewModel">The instance of SimpleAllowProhibitViewModel that will provide the data for display.</param>
        public SimpleAllowProhibitEdit(SimpleAllowProhibitViewModel viewModel) {
            InitializeComponent();

            // The bindings declared in the XAML resolve against this view model, so every
            // Allowed/Prohibited label, description and value shown here comes from it.
            DataContext = viewModel;
        }
	}

}
