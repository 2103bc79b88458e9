/*
 * Holds a single StateAllowed setting in a TransactionalPropertyBag. The bag stores the value and
 * keeps PropertyChanged handlers, registered together with this instance, and the constructor
 * hooks Validate to the bag's Preparing event.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class DesktopWallpaper : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }

        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public DesktopWallpaper() {
            _properties = new TransactionalPropertyBag( this );

            // This subscription is made after the bag exists, so Validate runs each time the bag
            // raises Preparing.
            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
