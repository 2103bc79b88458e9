/*
 * Models one StateAllowed setting stored in a TransactionalPropertyBag, with PropertyChanged
 * handlers forwarded to the bag along with this instance.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class MenuAnimation : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        /// <summary>
        /// There is no backing field: both accessors go to the bag, and each passes a lambda that
        /// refers to State itself.
        /// </summary>
        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public MenuAnimation() {
            _properties = new TransactionalPropertyBag( this );

            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
