/*
 * Hosts the desktop group filter editor; it binds the XAML to the given view model and routes
 * IFilterEdit.Filter reads and writes to that view model.
 */
using System.Windows.Controls;
using Obrotro.GroupPolicy.Filters.ViewModel;

namespace Obrotro.GroupPolicy.Filters.Views
{
    /// <summary>
    /// Interaction logic for DesktopGroupFilterEdit.xaml
    /// </summary>
    public partial class DesktopGroupFilterEdit : UserControl, IFilterEdit
    {
        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="viewModel"></param>
        public DesktopGroupFilterEdit(DesktopGroupFilterViewModel viewModel)
        {
            InitializeComponent();
            // One instance is both the binding source and the object Filter forwards to.
            DataContext = ViewModel = viewModel;
        }

        public DesktopGroupFilterViewModel ViewModel { get; set; }

        /// <summary>
        /// Filter
        /// </summary>
        public IFilter Filter { get { return ViewModel.Filter; } set { ViewModel.Filter = value; } }
    }
}
