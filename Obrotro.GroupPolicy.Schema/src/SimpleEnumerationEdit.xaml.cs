/*
 * Builds the edit control from markup, keeps the given enumeration view model and makes it the
 * DataContext that the markup's bindings use.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {
	/// <summary>
	/// Interaction logic for SimpleEnumerationEdit.xaml
	/// </summary>
	public partial class SimpleEnumerationEdit : UserControl {
		public SimpleEnumerationEdit(SimpleEnumerationViewModel viewModel) {
			InitializeComponent();
			this.ViewModel = viewModel;

			this.DataContext = this.ViewModel;
			}

		private SimpleEnumerationViewModel ViewModel { get; set; }
		}
	}
