/*
 * Holds a StateDefault state and a ColorDepth Value inside a TransactionalPropertyBag, which
 * stores both and keeps the PropertyChanged handlers added through the event below. Neither setter
 * checks its input, and Preparing calls Validate, which has an empty body, so any ColorDepth value
 * is kept exactly as given.
 */
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.ComponentModel;
using System.Linq.Expressions;
using Obrotro.ShadowPolicyUI.Properties;

namespace Obrotro.ICAPolicies
{
    public sealed class MaximumColorDepth : INotifyPropertyChanged
    {
        TransactionalPropertyBag _properties;

        public MaximumColorDepth()
        {
            _properties = new TransactionalPropertyBag(this);
            _properties.Preparing += (s, e) => { this.Validate(); };            
        }

        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        public ColorDepth Value
        {
            get { return _properties.Get(() => Value); }
            set { _properties.Set(() => Value, value); }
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
