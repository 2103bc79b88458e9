/*
 * Represents a single StateAllowed setting. Its value and its PropertyChanged subscribers are held
 * by a TransactionalPropertyBag that the constructor creates and ties to this instance.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class SpecialFolderRedirection : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public SpecialFolderRedirection() {
            _properties = new TransactionalPropertyBag( this );

            // Validate is called each time the bag raises Preparing; the event arguments are
            // ignored.
            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
