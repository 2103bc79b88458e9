/*
 * Holds a StateDefault state and an integer Value, both stored in a TransactionalPropertyBag that
 * also keeps the PropertyChanged subscribers. Every read and write goes through the bag, keyed by
 * a lambda that names the property. The bag's Preparing event calls Validate, which has an empty
 * body, so the only input check is in the Value setter.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.ShadowPolicyUI.Properties;

namespace Obrotro.ICAPolicies
{
    public sealed class IcaKeepAliveTimeout : INotifyPropertyChanged
    {
        TransactionalPropertyBag _properties;

        public IcaKeepAliveTimeout()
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
                // Both bounds are inclusive, so 0 and 3600 are stored. A value of -1 or 3601
                // throws before the bag is touched, and the old value stays.
                if (value < 0 || value > 3600)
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
