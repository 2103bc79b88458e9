/*
 * Carries one StateAllowed setting backed by a TransactionalPropertyBag. State reads and writes go
 * through the bag, as do PropertyChanged handler registrations, and Validate is attached to the
 * bag's Preparing event.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class WindowContentsVisibleWhileDragging : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public WindowContentsVisibleWhileDragging() {
            // The bag is created first because State, PropertyChanged and the Preparing
            // subscription below all use it.
            _properties = new TransactionalPropertyBag( this );

            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
