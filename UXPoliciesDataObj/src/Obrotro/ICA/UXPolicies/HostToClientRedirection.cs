/*
 * Wraps one StateAllowed setting whose value lives in a TransactionalPropertyBag rather than in a
 * field. The property, the PropertyChanged accessors and the Preparing hook all go through that
 * one bag, which the constructor creates.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.Linq.Expressions;
using System.ComponentModel;

namespace Obrotro.ICA.UXPolicies {
    public sealed class HostToClientRedirection : INotifyPropertyChanged {
        TransactionalPropertyBag _properties;

        /// <summary>
        /// Allowed or Prohibited, as the setting's descriptions say, like the wallpaper and
        /// animation settings.
        /// </summary>
        public StateAllowed State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }
        
        /// <summary>
        /// Handlers are not stored in this class; the bag keeps them, and is passed this instance
        /// with each one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { _properties.AddPropertyChangedHandler( this, value ); } remove { _properties.RemovePropertyChangedHandler( this, value ); } }

        public HostToClientRedirection() {
            _properties = new TransactionalPropertyBag( this );

            _properties.Preparing += (s, e) => Validate();
        }

        public void Validate() {
            /* empty */
        }
    }
}
