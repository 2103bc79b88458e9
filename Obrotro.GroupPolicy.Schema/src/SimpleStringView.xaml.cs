/*
 * Shows the string view model passed in; it is kept in a private property and becomes the
 * DataContext.
 */
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Interaction logic for SimpleStringView.xaml
    /// </summary>
    public partial class SimpleStringView : UserControl
    {
        public SimpleStringView(SimpleStringViewModel viewModel)
        {
            InitializeComponent();
            
            this.ViewModel = viewModel;

            this.DataContext = this.ViewModel;
        }

        /// <summary>
        /// Set only in the constructor to the same instance as DataContext.
        /// </summary>
        private SimpleStringViewModel ViewModel
        {
            get;
            set;
        }

    }
}
