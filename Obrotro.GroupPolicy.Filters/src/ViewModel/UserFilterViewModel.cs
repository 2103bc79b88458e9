/*
 * Backs the user filter editor. It holds a UserFilter, exposes its FilterValue for two-way
 * binding, and offers a browse command that opens a directory identity picker. A name picked there
 * is written through FilterValue, so the change is stored in the filter and announced to bindings.
 * FilterValue reads the filter field directly, so Filter must be read or set first.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.Win32.ObjectPicker;
using Obrotro.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for User filter.
    /// </summary>
    public class UserFilterViewModel : INotifyPropertyChanged
    {        
        private UserFilter _filter; 
        private RelayCommand _browseClickCommand;
        private readonly DsIdentityPicker _userPicker;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UserFilterViewModel()
        {
            // MultiSelect is off, which is why the browse handler reads only Identities[0].
            _userPicker = new DsIdentityPicker {MultiSelect = false};
        }

        /// <summary>
        /// UserFilter instance.
        /// </summary>
        public IFilter Filter
        {
            // An empty UserFilter is created lazily on first read.
            get { if (_filter == null)
                    _filter = new UserFilter(new TransactionalPropertyBag(), new OptionalStringParameters());
                return _filter; }
            // Any value that is not a UserFilter makes the cast throw; null clears the field so
            // the next get builds a new filter.
            set { if (_filter != value)
                { _filter = (UserFilter)value; } }
        }

        /// <summary>
        /// Name of user.
        /// </summary>
        public string FilterValue
        {
            get { return _filter.FilterValue; }
            set
            {
                // Compares before writing, so an unchanged name raises no event.
                if (value != _filter.FilterValue)
                {
                    _filter.FilterValue = value;                    
                    OnPropertyChanged("FilterValue");
                }
            }
        }

        #region ICommand

        /// <summary>
        /// Returns the _browseClickCommand
        /// </summary>
        public ICommand BrowseClickCommand
        {
            get
            {
                if (_browseClickCommand == null)
                    _browseClickCommand = new RelayCommand(ExecuteBrowseClickCommand);
                return _browseClickCommand;
            }
        }

        private void ExecuteBrowseClickCommand(object parameter)
        {
            // The command parameter is expected to be the hosting UserControl; its window owns the
            // picker dialog.
            Window window = Window.GetWindow(parameter as UserControl);

            // Nothing changes unless the picker reports OK.
            if (_userPicker.ShowDialog(window))
            {
                try
                {
                    // If an ArgumentException is thrown here, no PropertyChanged is raised for
                    // this pick.
                    FilterValue = _userPicker.Identities[0].Name;
                }
                catch (ArgumentException)
                {
                    // Swallow New Guid exception
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Event fired when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged - event fired the PropertyChanged event of any listeners.
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
