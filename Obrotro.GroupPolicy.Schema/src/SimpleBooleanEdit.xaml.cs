using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {

	/// <summary>
	/// Interaction logic for SimpleBooleanEdit.xaml
	/// </summary>
	public partial class SimpleBooleanEdit : UserControl {

        /// <summary>
        /// Initializes a new instance of the SimpleBooleanEdit class.
        /// </summary>
        /// <param name="viewModel">The instance of SimpleBooleanViewModel that will provide the data for display.</param>
        public SimpleBooleanEdit(SimpleBooleanViewModel viewModel) {
            // Binds the check box to the view model's IsEnabled.
            InitializeComponent();

            this.DataContext = viewModel;
        }
	}
}
