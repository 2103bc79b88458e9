using System.ComponentModel;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for desktop kind filter.
    /// </summary>
    public class DesktopKindFilterViewModel : INotifyPropertyChanged
    {
        private DesktopKindFilter _filter;

        /// <summary>
        /// DesktopKindFilter instance; an empty one is made on first read.
        /// </summary>
        public IFilter Filter
        {
            get
            {
                if (_filter == null)
                    _filter = new DesktopKindFilter(new TransactionalPropertyBag(), new DesktopKindParameters());
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = (DesktopKindFilter)value;
                }
            }
        }

        /// <summary>
        /// The kinds to choose from.
        /// </summary>
        public System.Array Kinds
        {
            get { return System.Enum.GetValues(typeof(DesktopKind)); }
        }

        /// <summary>
        /// Kind of desktop.
        /// </summary>
        public DesktopKind Kind
        {
            get { return _filter.Kind; }
            set
            {
                if (value != _filter.Kind)
                {
                    _filter.Kind = value;
                    OnPropertyChanged("Kind");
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
