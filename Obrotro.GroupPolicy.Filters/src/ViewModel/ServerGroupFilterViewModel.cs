using System.ComponentModel;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for ServerGroup filter.
    /// </summary>
    public class ServerGroupFilterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerGroupFilterViewModel()
        {
        }

        /// <summary>
        /// ServerGroupFilter instance.
        /// </summary>
        public IFilter Filter
        {
            // Lazily builds an empty server group filter so bindings never get null.
            get { if (_filter == null)
                    _filter = new ServerGroupFilter(new TransactionalPropertyBag(), new OptionalStringParameters());
                return _filter; }
            // The setter casts, so only a ServerGroupFilter is accepted, and it raises no property
            // change.
            set { if (_filter != value)
                { _filter = (ServerGroupFilter)value; } }
        }
        /// <summary>
        /// FilterValue reads this directly, so Filter must be read or set before that.
        /// </summary>
        private ServerGroupFilter _filter;

        /// <summary>
        /// Name of the ServerGroup.
        /// </summary>
        public string FilterValue
        {
            get { return _filter.FilterValue; }
            set
            {
                // Skips both the write and the notification when the value is the same.
                if (value != _filter.FilterValue)
                {
                    _filter.FilterValue = value;                    
                    OnPropertyChanged("FilterValue");
                }
            }
        }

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
            // Copying to a local means a handler removed on another thread cannot leave a null
            // call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
