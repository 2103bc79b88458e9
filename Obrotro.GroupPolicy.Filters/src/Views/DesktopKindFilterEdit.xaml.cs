/*
 * Code-behind for the desktop kind filter editor, binding its XAML to the supplied view model and
 * exposing that view model's filter.
 */
using System.Windows.Controls;
using Obrotro.GroupPolicy.Filters.ViewModel;

namespace Obrotro.GroupPolicy.Filters.Views
{
    /// <summary>
    /// Interaction logic for DesktopKindFilterEdit.xaml
    /// </summary>
    public partial class DesktopKindFilterEdit : UserControl, IFilterEdit
    {
        /// <summary>
        /// Constructors
        /// </summary>
        /// <param name="viewModel"></param>
        public DesktopKindFilterEdit(DesktopKindFilterViewModel viewModel)
        {
            InitializeComponent();
            // DataContext and ViewModel share the instance, so bound edits reach the forwarded
            // filter.
            DataContext = ViewModel = viewModel;
        }

        public DesktopKindFilterViewModel ViewModel { get; set; }

        /// <summary>
        /// Filter
        /// </summary>
        public IFilter Filter { get { return ViewModel.Filter; } set { ViewModel.Filter = value; } }
    }
}
