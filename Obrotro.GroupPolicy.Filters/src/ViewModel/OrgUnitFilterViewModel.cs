/*
 * Backs the organizational-unit filter editor. It holds an OrgUnitFilter, exposes its
 * distinguished name for two-way editing and its FilterValue for display, and offers a browse
 * command. The constructor builds a directory container picker and roots it at the current domain.
 * If the domain lookup fails, the root stays null and the browse command reports that it cannot
 * run. Read or set Filter before using DN or OU, because both go straight to the filter field.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Obrotro.GroupPolicy.Filters.Views;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.Win32.ObjectPicker;
using Obrotro.Windows;
using Obrotro.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Obrotro.GroupPolicy.Filters.Resources;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for Organizational Unit Filter.
    /// </summary>
    public class OrgUnitFilterViewModel : INotifyPropertyChanged
    {    
        private OrgUnitFilter _filter; 
        private RelayCommand _browseClickCommand;
        /// <summary>
        /// Built once in the constructor and reused by every browse, so its RootPath, its rules and
        /// the last Path persist between dialogs.
        /// </summary>
        private readonly DsSingleContainerBrowser _ouPicker;

        public OrgUnitFilterViewModel() : this(null)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public OrgUnitFilterViewModel(IDialogHost  iDialogHost)
        {
            // OK is enabled only for paths that contain "OU=" in any case, so "OU=Sales,DC=x" can
            // be picked but "CN=Users,DC=x" cannot.
            _ouPicker = new DsSingleContainerBrowser
                            {
                                EnableOkFunc = delegate(string adsPath) { return adsPath.IndexOf("OU=", StringComparison.OrdinalIgnoreCase) > -1; },
                                FilterFunc =
                                    delegate(string adsPath, string displayName, string objectClass)
                                    {
                                        // Only objects whose class contains organizationalUnit, in
                                        // any case, are listed in the picker.
                                        return objectClass.IndexOf("organizationalUnit", StringComparison.OrdinalIgnoreCase) > -1;
                                    }
                            };
            // Any failure finding the domain or its entry is traced and, when a host was given,
            // shown as a warning; the view model is still built, with no RootPath.
            try
            {
                using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain())
                    if (domain != null)
                    {
                        using (var entry = domain.GetDirectoryEntry())
                        {
                            if (entry != null)
                            {
                                // This is the default path that will be displayed if Path is set to null
                                _ouPicker.RootPath = entry.Path;
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);

                // The parameterless constructor passes null here, so in that case the failure is
                // only traced.
                if (iDialogHost != null)
                {
                    var msgBox = new CtxMessageBox
                    {
                        Caption = Strings.Main_MessageBoxCaption,
                        Icon = CtxMessageBoxIcon.Warning,
                        Text = Strings.ErrorCouldNotGetDomain,
                        Buttons = CtxMessageBoxButton.Ok
                    };
                    iDialogHost.ShowDialog(msgBox);
                }
            }            
        }

        /// <summary>
        /// OrgUnitFilter instance
        /// </summary>
        public IFilter Filter
        {
            // Lazily creates an empty OrgUnitFilter the first time it is read with none set.
            get { if (_filter == null)
                    _filter = new OrgUnitFilter(new TransactionalPropertyBag(), new OrgUnitParameters());
                return _filter; }
            // The cast throws for any IFilter that is not an OrgUnitFilter; null is accepted and
            // makes the next get create a fresh filter. No PropertyChanged is raised when the
            // filter is swapped.
            set { if (_filter != value)
                { _filter = (OrgUnitFilter)value; } 
            }
        }

        /// <summary>
        /// Distinguished Name of the OU
        /// </summary>
        public string DN
        {
            get { return _filter.DN; }
            set
            {
                // Writes and notifies only on a real change, so setting the same DN again raises
                // no events.
                if (value != _filter.DN)
                {
                    _filter.DN = value;                    
                    OnPropertyChanged("DN");
                    // OU is raised as well so bindings re-read the filter's FilterValue after the
                    // DN changes.
                    OnPropertyChanged("OU");
                }
            }
        }

        /// <summary>
        /// Canonical Name of the OU, including the domain name
        /// </summary>
        public string OU
        {
            get { return _filter.FilterValue; }
        }

        #region ICommand

        public ICommand BrowseClickCommand
        {
            get
            {
                // Created on first use, with HaveCurrentDomain as its can-execute check.
                if (_browseClickCommand == null)
                    _browseClickCommand = new RelayCommand(ExecuteBrowseClickCommand, HaveCurrentDomain);
                return _browseClickCommand;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ExecuteBrowseClickCommand(object parameter)
        {
            // The command parameter is expected to be the hosting UserControl; the window that
            // contains it becomes the dialog's owner.
            Window window = Window.GetWindow(parameter as UserControl);

            try
            {
                // Seeds the picker with the current DN so the dialog opens at the OU already
                // chosen.
                _ouPicker.Path = DN;

                if (_ouPicker.ShowDialog(window))
                {
                    // Assigned through the property so the DN and OU notifications fire;
                    // cancelling leaves DN as it was.
                    DN = _ouPicker.Path;
                }
            }
            catch (Exception e)
            {
                // Picker errors are traced and otherwise ignored.
                Trace.WriteLine(e);
            }
        }

        private bool HaveCurrentDomain(object parameter)
        {
            // False when the constructor could not find the domain root, which keeps the browse
            // command disabled.
            return (_ouPicker.RootPath != null);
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
