/*
 * Holds one USB plug-and-play redirection policy setting. The State value is stored in a
 * transactional property bag, and PropertyChanged subscriptions are handed to that bag.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.GroupPolicy.Utilities.Transactions;

namespace Obrotro.ICA.VCPolicies
{
    public sealed class UsbPlugAndPlayRedirection : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;
        
        public UsbPlugAndPlayRedirection()
        {
            _properties = new TransactionalPropertyBag(this);
            // Validate runs each time the bag raises its Preparing event.
            _properties.Preparing += (s, e) => { Validate(); };
        }
        
        /// <summary>
        /// The lambda names the State property to the bag for both reading and writing.
        /// </summary>
        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }
        
        public void Validate() {}
    }
}
