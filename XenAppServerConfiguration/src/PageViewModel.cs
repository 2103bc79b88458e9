#region Using Directives

#region BCL Markup Directives

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

#endregion

#endregion

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// The page model.
    /// </summary>
    [DebuggerDisplay("Name = {Name}")]
    public class PageViewModel
    {
        #region Fields

        /// <summary>
        /// Flag indicating if the page is currently selected.
        /// </summary>
        private bool _isSelected;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a page model for the the given page name.
        /// </summary>
        /// <param name="name">The name of the page.</param>
        public PageViewModel(string name)
        {
            // Name is not validated; null or duplicate names are accepted and only shown by the
            // debugger display.
            Name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets a value indicating whether IsSelectable.
        /// </summary>
        public bool IsSelectable
        {
            // With no handler assigned the page counts as selectable; the handler is evaluated on
            // every read, so the result can change without any notification.
            get { return InvokeHandler(IsSelectableHandler, true); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSelected.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the same value again returns here, so the Selected or Deselected handler
                // runs only on an actual change, never twice in a row for one state.
                if (_isSelected == value)
                {
                    return;
                }

                // The field is written before the callback so that OnSelectionChanged reads the
                // new state and picks the matching handler.
                _isSelected = value;
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsBackButtonEnabled.
        /// </summary>
        public bool IsBackButtonEnabled
        {
            // Buttons stay enabled and visible by default; a page assigns a handler only to
            // override one state.
            get { return InvokeHandler(IsBackButtonEnabledHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsBackButtonVisible.
        /// </summary>
        public bool IsBackButtonVisible
        {
            get { return InvokeHandler(IsBackButtonVisibleHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsNextButtonEnabled.
        /// </summary>
        public bool IsNextButtonEnabled
        {
            get { return InvokeHandler(IsNextButtonEnabledHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsNextButtonVisible.
        /// </summary>
        public bool IsNextButtonVisible
        {
            get { return InvokeHandler(IsNextButtonVisibleHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsFinishButtonEnabled.
        /// </summary>
        public bool IsFinishButtonEnabled
        {
            get { return InvokeHandler(IsFinishButtonEnabledHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsFinishButtonVisible.
        /// </summary>
        public bool IsFinishButtonVisible
        {
            // Unlike every other button flag, Finish defaults to hidden, so only a page that
            // assigns IsFinishButtonVisibleHandler shows it.
            get { return InvokeHandler(IsFinishButtonVisibleHandler, false); }
        }

        /// <summary>
        /// Gets a value indicating whether IsCancelButtonEnabled.
        /// </summary>
        public bool IsCancelButtonEnabled
        {
            get { return InvokeHandler(IsCancelButtonEnabledHandler, true); }
        }

        /// <summary>
        /// Gets a value indicating whether IsCancelButtonVisible.
        /// </summary>
        public bool IsCancelButtonVisible
        {
            get { return InvokeHandler(IsCancelButtonVisibleHandler, true); }
        }

        /// <summary>
        /// Gets or sets the handler for determining if the page is Selectable.
        /// </summary>
        public Func<bool> IsSelectableHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is BackButtonEnabled.
        /// </summary>
        public Func<bool> IsBackButtonEnabledHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is BackButtonVisible.
        /// </summary>
        public Func<bool> IsBackButtonVisibleHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is NextButtonEnabled.
        /// </summary>
        public Func<bool> IsNextButtonEnabledHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is NextButtonVisible.
        /// </summary>
        public Func<bool> IsNextButtonVisibleHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is FinishButtonEnabled.
        /// </summary>
        public Func<bool> IsFinishButtonEnabledHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is FinishButtonVisible.
        /// </summary>
        public Func<bool> IsFinishButtonVisibleHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is CancelButtonEnabled.
        /// </summary>
        public Func<bool> IsCancelButtonEnabledHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler for determining if the page is CancelButtonVisible.
        /// </summary>
        public Func<bool> IsCancelButtonVisibleHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler to call when the page is selected.
        /// </summary>
        public Action SelectedHandler { get; set; }

        /// <summary>
        /// Gets or sets the handler to call when the page is deselected.
        /// </summary>
        public Action DeselectedHandler { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// A helper to simplify the process of invoking the given handler.
        /// </summary>
        /// <param name="handler">The handler to invoke.</param>
        /// <param name="defaultValue">The default value to return if no handler is found.</param>
        /// <returns>The value returned by the handler or the default value if no handler was found.</returns>
        protected static bool InvokeHandler(Func<bool> handler, bool defaultValue)
        {
            // A null handler means the page did not customise this state, and the caller's default
            // applies; an exception thrown by the handler propagates to the property reader.
            if (handler != null)
            {
                return handler();
            }

            return defaultValue;
        }

        /// <summary>
        /// Called when the value of IsSelected changes.
        /// </summary>
        /// <remarks>
        /// Invokes either the SelectedHandler or the DeselectedHandler based on the current selection state.
        /// </remarks>
        private void OnSelectionChanged()
        {
            // The handler is captured in a local before the null check, so reassigning the
            // property from inside another callback cannot leave a null between check and call.
            var handler = IsSelected ? SelectedHandler : DeselectedHandler;
            if (handler != null)
            {
                // This runs synchronously inside the IsSelected setter, so a handler that sets
                // IsSelected again re-enters this method before the outer assignment returns.
                handler();
            }
        }

        #endregion
    }
}
