/*
 * Builds the view control from markup, keeps the given enumeration view model and sets it as the
 * DataContext for the markup's bindings.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {
	/// <summary>
	/// Interaction logic for SimpleEnumerationView.xaml
	/// </summary>
	public partial class SimpleEnumerationView : UserControl {
		public SimpleEnumerationView(SimpleEnumerationViewModel viewModel) {
			InitializeComponent();
			this.ViewModel = viewModel;

			this.DataContext = this.ViewModel;
			}

		private SimpleEnumerationViewModel ViewModel { get; set; }
		}
	}
