/*
 * Shows the multi-string view model passed in, which becomes its DataContext; this class handles
 * no events.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Interaction logic for SimpleMultiStringView.xaml
    /// </summary>
    public partial class SimpleMultiStringView : UserControl
    {
        public SimpleMultiStringView(SimpleMultiStringViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
