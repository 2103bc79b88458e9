using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Obrotro.GarbeVio.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// A button of the wizard or of one of its pages: its text, whether it shows and whether it can
    /// be pressed. A page's buttons say what the wizard shows while that page is current.
    /// </summary>
    public class WizardButton : INotifyPropertyChanged
    {
        private string _text;
        private bool _isVisible = true;
        private bool _isEnabled = true;

        public WizardButton(string text)
        {
            _text = text;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get { return _text; }
            set { if (_text != value) { _text = value; OnPropertyChanged("Text"); } }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; OnPropertyChanged("IsVisible"); } }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { if (_isEnabled != value) { _isEnabled = value; OnPropertyChanged("IsEnabled"); } }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// One of the wizard's own buttons, bound by the view as a command. Execute performs the
    /// wizard's move whether or not the button shows; the view binds IsEnabled (which the wizard
    /// may change from any thread) rather than asking CanExecute.
    /// </summary>
    public sealed class WizardCommand : WizardButton, ICommand
    {
        private readonly Action _execute;

        internal WizardCommand(string text, Action execute)
            : base(text)
        {
            _execute = execute;
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute()
        {
            _execute();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }
}
