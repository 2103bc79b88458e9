/*
 * Builds the view control from markup and binds it by making the given multiline string view model
 * its DataContext.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema {
	/// <summary>
	/// Interaction logic for SimpleMultilineStringView.xaml
	/// </summary>
	public partial class SimpleMultilineStringView : UserControl {
		public SimpleMultilineStringView(SimpleMultilineStringViewModel viewModel) {
			InitializeComponent();
			DataContext = viewModel;
			}
		}
	}
