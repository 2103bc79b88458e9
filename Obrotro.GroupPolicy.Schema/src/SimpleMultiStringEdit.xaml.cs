/*
 * Code-behind for the list editor of strings: it turns key presses, focus changes and selection
 * changes into calls on the SimpleMultiStringViewModel commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Interaction logic for SimpleMultiStringEdit.xaml
    /// </summary>
    public partial class SimpleMultiStringEdit : UserControl
    {
        public SimpleMultiStringEdit(SimpleMultiStringViewModel viewModel)
        {
            InitializeComponent();
            // The same instance serves as DataContext for bindings and as the private ViewModel
            // the handlers below use to run commands directly.
            this.DataContext = this.ViewModel = viewModel;
        }

        private SimpleMultiStringViewModel ViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// When an edit text box loads, its whole text is selected and it takes focus, so typing
        /// replaces the current value at once.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.SelectAll();
            textBox.Focus();
        }

        /// <summary>
        /// AddedItems is empty when the selection is cleared, so only a real new selection is
        /// scrolled into view.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                this.StringItemListBox.ScrollIntoView(e.AddedItems[0]);
            }
        }

        /// <summary>
        /// The text box's Tag is handed to the commands as the item being edited; setting Handled
        /// stops Return and Escape from going on to other handlers.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.Key == Key.Return)
            {
                this.ViewModel.AcceptEditCommand.Execute(textBox.Tag);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                this.ViewModel.CancelEditCommand.Execute(textBox.Tag);
                e.Handled = true;
            }
        }

        /// <summary>
        /// LostFocus also bubbles up from child elements, so the edit is canceled only once focus
        /// has left the whole grid; the item comes from SelectedItem because the grid has no Tag to
        /// pass.
        /// </summary>
        private void Grid_LostFocus(object sender, RoutedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (!grid.IsKeyboardFocusWithin)
            {
                this.ViewModel.CancelEditCommand.Execute(this.ViewModel.SelectedItem);
            }
            
        }
    }
}
