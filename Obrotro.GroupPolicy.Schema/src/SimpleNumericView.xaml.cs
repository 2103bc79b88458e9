/*
 * Shows the numeric view model passed in, which becomes its DataContext.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Interaction logic for SimpleNumericView.xaml
    /// </summary>
    public partial class SimpleNumericView : UserControl
    {
        public SimpleNumericView(SimpleNumericViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
