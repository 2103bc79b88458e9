/*
 * Holds a StateDefault state and an integer Value in a TransactionalPropertyBag. The bag stores
 * both values and keeps the PropertyChanged handlers forwarded by the event below. Before
 * preparing, the bag calls Validate, which has an empty body, so the setter below is the only
 * check.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.ShadowPolicyUI.Properties;

namespace Obrotro.ICAPolicies
{
    public sealed class SessionReliabilityPort : INotifyPropertyChanged
    {
        TransactionalPropertyBag _properties;

        public SessionReliabilityPort()
        {
            _properties = new TransactionalPropertyBag(this);
            _properties.Preparing += (s, e) => { this.Validate(); };            
        }

        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        public Int32 Value
        {
            get { return _properties.Get(() => Value); }
            set 
            {
                // The lowest accepted value is 1, so zero is refused as well as negatives. For
                // example, 1 is stored, while 0 throws InvalidOperationException and the bag keeps
                // its previous value.
                if ((value < 1))
                {
                    throw new System.InvalidOperationException(Obrotro.ShadowPolicyUI.Properties.Resources.NegativeValues_ValidationMessage);
                }
                else
                {
                    _properties.Set(() => Value, value);
                }
            }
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
