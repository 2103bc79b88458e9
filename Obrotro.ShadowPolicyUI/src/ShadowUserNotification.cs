/*
 * Holds a single value of type State inside a TransactionalPropertyBag. Reads and writes go
 * through the bag, keyed by a lambda naming the property, and PropertyChanged handlers are
 * registered with the bag. The bag's Preparing event runs Validate, whose body is empty.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.ShadowPolicyUI.Properties;

namespace Obrotro.ICAPolicies
{
    public sealed class ShadowUserNotification : INotifyPropertyChanged
    {

        TransactionalPropertyBag _properties;

        public ShadowUserNotification()
        {
            _properties = new TransactionalPropertyBag(this);
            _properties.Preparing += (s, e) => { this.Validate(); };
        }

        public State State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        #endregion

        public void Validate()
        {
        }
    }
}
