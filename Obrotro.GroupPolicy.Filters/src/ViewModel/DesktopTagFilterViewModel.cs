using System.ComponentModel;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for desktop tag filter.
    /// </summary>
    public class DesktopTagFilterViewModel : INotifyPropertyChanged
    {
        private DesktopTagFilter _filter;

        /// <summary>
        /// DesktopTagFilter instance; an empty one is made on first read.
        /// </summary>
        public IFilter Filter
        {
            get
            {
                if (_filter == null)
                    _filter = new DesktopTagFilter(new TransactionalPropertyBag(), new XenDesktopFilterParameters());
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = (DesktopTagFilter)value;
                }
            }
        }

        /// <summary>
        /// Name of the desktop tag.
        /// </summary>
        public string FilterValue
        {
            get { return _filter.FilterValue; }
            set
            {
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

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
