/*
 * Holds a StateDefault state and an integer Value in a TransactionalPropertyBag. The bag keeps
 * both values and the PropertyChanged handlers added through the forwarded event. Its Preparing
 * event calls Validate, whose body is empty, leaving the Value setter as the only check.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.ShadowPolicyUI.Properties;

namespace Obrotro.ICAPolicies
{
    public sealed class SessionIdleTimerInterval : INotifyPropertyChanged
    {
        TransactionalPropertyBag _properties;

        public SessionIdleTimerInterval()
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
                // Only values below zero are refused. For example, 0 is stored, while -1 throws
                // InvalidOperationException and leaves the previous value in the bag; there is no
                // upper limit.
                if (value < 0)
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
