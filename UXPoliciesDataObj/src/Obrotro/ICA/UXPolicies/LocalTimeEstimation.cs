/*
 * Keeps a StateAllowed setting in a TransactionalPropertyBag built by the constructor. Reads,
 * writes and PropertyChanged subscriptions are all delegated to it, and Validate is hooked to its
 * Preparing event.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class LocalTimeEstimation : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        /// <summary>
        /// Allowed or Prohibited, as the setting's descriptions say.
        /// </summary>
        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public LocalTimeEstimation() {
            // This must run before anything else touches _properties, because every member
            // dereferences it.
            _properties = new TransactionalPropertyBag( this );

            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
