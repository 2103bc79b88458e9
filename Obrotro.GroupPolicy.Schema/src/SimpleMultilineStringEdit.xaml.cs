/*
 * Builds the edit control from markup and binds it by making the given multiline string view model
 * its DataContext.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {
	/// <summary>
	/// Interaction logic for SimpleMultilineStringEdit.xaml
	/// </summary>
	public partial class SimpleMultilineStringEdit : UserControl {
		public SimpleMultilineStringEdit(SimpleMultilineStringViewModel viewModel) {
			InitializeComponent();

			DataContext = viewModel;
			}
		}
	}
