using System.ComponentModel;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.GroupPolicy.Filters.ViewModel
{
    /// <summary>
    /// ViewModel for access control filter.
    /// </summary>
    public class AccessControlFilterViewModel : INotifyPropertyChanged
    {
        private AccessControlFilter _filter;

        /// <summary>
        /// AccessControlFilter instance; an empty one is made on first read.
        /// </summary>
        public IFilter Filter
        {
            get
            {
                if (_filter == null)
                    _filter = new AccessControlFilter(new TransactionalPropertyBag(), new AccessControlParameters());
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    _filter = (AccessControlFilter)value;
                }
            }
        }

        /// <summary>
        /// The connection types to choose from.
        /// </summary>
        public System.Array ConnectionTypes
        {
            get { return System.Enum.GetValues(typeof(AccessControlConnectionType)); }
        }

        /// <summary>
        /// With or without an access gateway.
        /// </summary>
        public AccessControlConnectionType ConnectionType
        {
            get { return _filter.ConnectionType; }
            set
            {
                if (value != _filter.ConnectionType)
                {
                    _filter.ConnectionType = value;
                    OnPropertyChanged("ConnectionType");
                }
            }
        }

        /// <summary>
        /// Pattern of the access gateway farm name.
        /// </summary>
        public string AccessGatewayFarm
        {
            get { return _filter.AccessGatewayFarm; }
            set
            {
                if (value != _filter.AccessGatewayFarm)
                {
                    _filter.AccessGatewayFarm = value;
                    OnPropertyChanged("AccessGatewayFarm");
                }
            }
        }

        /// <summary>
        /// Pattern of the access condition.
        /// </summary>
        public string AccessCondition
        {
            get { return _filter.AccessCondition; }
            set
            {
                if (value != _filter.AccessCondition)
                {
                    _filter.AccessCondition = value;
                    OnPropertyChanged("AccessCondition");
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
