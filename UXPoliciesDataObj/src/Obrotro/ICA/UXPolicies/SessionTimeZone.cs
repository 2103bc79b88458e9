/*
 * Holds two settings in one TransactionalPropertyBag: a StateDefault state and a
 * SessionTimeZoneOption value. PropertyChanged handlers and the Preparing-to-Validate hook are
 * also routed through that bag.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class SessionTimeZone : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        public StateDefault State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        /// <summary>
        /// Value is stored separately from State, and nothing here ties the two together, so each
        /// can be set without the other.
        /// </summary>
        public SessionTimeZoneOption Value { get { return _properties.Get(() => Value); } set { _properties.Set(() => Value, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public SessionTimeZone() {
            _properties = new TransactionalPropertyBag( this );

            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
