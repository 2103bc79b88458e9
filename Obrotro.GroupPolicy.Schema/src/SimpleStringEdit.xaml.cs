/*
 * Code-behind for the string edit control; the view model it is given serves as both its
 * DataContext and its public ViewModel property.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema
{
    public partial class SimpleStringEdit : UserControl
    {
        public SimpleStringEdit(SimpleStringViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = this.ViewModel = viewModel;
        }

        public SimpleStringViewModel ViewModel
        {
            get;
            set;
        }
    }
}
