/*
 * Code-behind for the access control filter editor; it loads its XAML and hands the given view
 * model to bindings and to IFilterEdit callers.
 */
using System.Windows.Controls;
using Obrotro.GroupPolicy.Filters.ViewModel;

namespace Obrotro.GroupPolicy.Filters.Views
{
    /// <summary>
    /// Interaction logic for AccessControlFilterEdit.xaml
    /// </summary>
    public partial class AccessControlFilterEdit : UserControl, IFilterEdit
    {
        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="viewModel"></param>
        public AccessControlFilterEdit(AccessControlFilterViewModel viewModel)
        {
            InitializeComponent();
            // The same instance serves as binding source and as the target of Filter forwarding.
            DataContext = ViewModel = viewModel;
        }

        public AccessControlFilterViewModel ViewModel { get; private set; }

        /// <summary>
        /// Filter
        /// </summary>
        public IFilter Filter { get { return ViewModel.Filter; } set { ViewModel.Filter = value; } }
    }
}
