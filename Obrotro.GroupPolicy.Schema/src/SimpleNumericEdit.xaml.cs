/*
 * Code-behind for the numeric text box; it vets typed and pasted text with the static checks on
 * SimpleNumericViewModel before the text reaches the box.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Obrotro.GroupPolicy.Schema
{
    /// <summary>
    /// Interaction logic for SimpleNumericEdit.xaml
    /// </summary>
    public partial class SimpleNumericEdit : UserControl
    {
        public SimpleNumericEdit(SimpleNumericViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// The caret position is passed so that a minus sign is accepted only at the start of the
        /// box.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            SimpleNumericViewModel.PreviewTextInput(textBox.CaretIndex, e);
        }

        /// <summary>
        /// A paste is cancelled unless it holds a string that parses as a whole int on its own;
        /// data without a string format is always rejected.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!SimpleNumericViewModel.IsTextValid(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
