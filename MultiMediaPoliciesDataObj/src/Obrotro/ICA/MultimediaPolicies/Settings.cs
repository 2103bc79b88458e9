using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obrotro.GroupPolicy.Utilities.Transactions;
using MultiMediaPoliciesDataObj.Properties;

namespace Obrotro.ICA.MultimediaPolicies
{

    #region Sound Quality

    /// <summary>
    /// Controls quality of sound.
    /// </summary>
    public sealed class AudioQuality : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public AudioQuality()
        {
            // The bag holds every property value and tracks changes for the transaction, so the
            // object itself keeps no other fields.
            _properties = new TransactionalPropertyBag(this);
            // Validate runs every time the bag prepares a commit. A throw from it is what rejects
            // invalid input before it is committed.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        /// <summary>
        /// Value of the Policy
        /// </summary>
        public AudioQualityOption Value
        {
            get { return _properties.Get(() => Value); }
            set { _properties.Set(() => Value, value); }
        }

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are registered with the bag, so change notifications come from the bag and
            // carry this object as the sender.
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region Allow Microphone Redirection

    /// <summary>
    /// Allow Microphone Redirection
    /// </summary>
    public sealed class MicrophoneRedirection : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Policy Constructor
        /// </summary>
        public MicrophoneRedirection()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked the same way as the other settings, so a commit always calls Validate even
            // though it checks nothing here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateAllowed State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region ICA\\Multimedia

    /// <summary>
    /// Multimedia Acceleration
    /// </summary>
    public sealed class MultimediaAcceleration : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public MultimediaAcceleration()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, keeping this setting in line with the
            // others.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateAllowed State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }



    }

    #endregion

    #region Multimedia Acceleration Default Buffer Size

    /// <summary>
    /// Controls Multimedia Acceleration Default Buffer Size
    /// </summary>
    public sealed class MultimediaAccelerationDefaultBufferSize : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public MultimediaAccelerationDefaultBufferSize()
        {
            _properties = new TransactionalPropertyBag(this);
            // The range check lives in the Value setter instead, so Validate adds no further rule
            // here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        /// <summary>
        /// Value of the Policy
        /// </summary>
        public int Value
        {
            get { return _properties.Get(() => Value); }
            set
            {
                // Range is 1 to 10 inclusive, matching the resource message. The check runs in the
                // setter before the bag sees the value, so an out-of-range value throws at
                // assignment and is never staged.
                if (value < 1 || value > 10)
                {
                    throw new InvalidOperationException(Resources.RAVEBufferSize_ValidationMessage);
                }

                // Reached only after the range check passes.
                _properties.Set(() => Value, value);
            }
        }

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region Multimedia Acceleration Use Default Buffer Size

    /// <summary>
    /// Controls Multimedia Acceleration Use Default Buffer Size
    /// </summary>
    public sealed class MultimediaAccelerationUseDefaultBufferSize : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public MultimediaAccelerationUseDefaultBufferSize()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it checks nothing here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public State State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region Enable Conferencing

    /// <summary>
    /// Allow Multimedia Conferencing
    /// </summary>
    public sealed class MultimediaConferencing : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Policy Constructor
        /// </summary>
        public MultimediaConferencing()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it checks nothing here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateAllowed State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion


    #region HDX MediaStream for Flash

    /// <summary>
    /// HDX MediaStream for Flash Acceleration
    /// </summary>
    public sealed class FlashAcceleration : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashAcceleration()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it checks nothing here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public State State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }



    }

    #endregion

    #region Flash Event Logging

    /// <summary>
    /// HDX MediaStream for Flash Event Logging
    /// </summary>
    public sealed class FlashEventLogging : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashEventLogging()
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it checks nothing here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public State State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }


    }

    #endregion

    #region Flash Latency Threshold

    /// <summary>
    /// Latency Threshold Setting
    /// </summary>
    public sealed class FlashLatencyThreshold : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashLatencyThreshold()
        {
            _properties = new TransactionalPropertyBag(this);
            // The range check lives in the Value setter instead, so Validate adds no further rule
            // here.
            _properties.Preparing += (s, e) => Validate();
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        /// <summary>
        /// Value of the Policy
        /// </summary>
        public int Value
        {
            get { return _properties.Get(() => Value); }
            set
            {
                // Range is 0 to 5000 inclusive. The explanation text says 0 turns the indicator
                // off, so 0 has to stay valid. The upper bound of 5000 is enforced here even
                // though the message only mentions the lower bound.
                if (value < 0 || value > 5000)
                {
                    throw new InvalidOperationException(Resources.HDXFlashLatencyThreshold_ValidationMessage);
                }

                // Reached only after the range check passes.
                _properties.Set(() => Value, value);
            }
        }

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion


    #region Per-URL Blacklist

    /// <summary>
    /// List of Domains that will get blacklisted.
    /// </summary>
    public sealed class FlashUrlBlacklist : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashUrlBlacklist(TransactionalCollection<string> initialValues)
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it places no rule on the
            // entries.
            _properties.Preparing += (s, e) => Validate();

            // Values has no setter, so the constructor is the only place the collection is
            // attached. Callers add or remove entries through the collection itself rather than
            // replacing it.
            _properties.Set(() => Values, initialValues);
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }



        /// <summary>
        /// Value of the Policy
        /// </summary>
        public TransactionalCollection<string> Values
        {
            get { return _properties.Get(() => Values); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region Server-Side Content Fetching Whitelist

    /// <summary>
    /// List of Domains that will get whitelisted.
    /// </summary>
    public sealed class FlashServerSideContentFetchingWhitelist : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashServerSideContentFetchingWhitelist(TransactionalCollection<string> initialValues)
        {
            _properties = new TransactionalPropertyBag(this);
            // Hooked so that every commit calls Validate, even though it places no rule on the
            // entries.
            _properties.Preparing += (s, e) => Validate();

            // Values has no setter, so the collection given here stays attached for the object's
            // whole life. Edits go through the collection, not through reassignment.
            _properties.Set(() => Values, initialValues);
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        /// <summary>
        /// Value of the Policy
        /// </summary>
        public TransactionalCollection<string> Values
        {
            get { return _properties.Get(() => Values); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
        }

    }

    #endregion

    #region Flash ClientContent URL Rewriting Rules

    /// <summary>
    /// List of URL Rewriting Rules, each a filter item and its replacement separated by spaces.
    /// </summary>
    public sealed class FlashClientContentURLRewritingRules : INotifyPropertyChanged
    {
        private TransactionalPropertyBag _properties;

        /// <summary>
        /// Setting Constructor
        /// </summary>
        public FlashClientContentURLRewritingRules(TransactionalCollection<string> initialValues)
        {
            _properties = new TransactionalPropertyBag(this);
            // Must be hooked before any commit, so the rewriting-rule format check in Validate
            // runs on every commit.
            _properties.Preparing += (s, e) => Validate();

            // The collection is attached before any edit. Validate reads it whenever State is
            // Enabled, so it must be in place first.
            _properties.Set(() => Values, initialValues);
        }

        /// <summary>
        /// State of the Policy
        /// </summary>
        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        /// <summary>
        /// Value of the Policy
        /// </summary>
        public TransactionalCollection<string> Values
        {
            get { return _properties.Get(() => Values); }
        }


        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        /// <summary>
        /// Validates the Data Object
        /// </summary>
        public void Validate()
        {
            // Only checked when State is Enabled, so a disabled or default policy can hold
            // malformed rules. Each entry must be one non-space run, one or more spaces, then
            // another non-space run. "a b" and "a   b" pass; "a", "a b c", " a b" and "a b " fail,
            // and so does an empty entry.
            if (State == StateDefault.Enabled && Values.Any(s => !Regex.IsMatch(s, @"^[^ ]+[ ]+[^ ]+$")))
            {
                // Thrown from the Preparing handler, so a malformed rule list stops the commit
                // instead of being saved.
                throw new InvalidOperationException(Resources.HDXFlashClientContentURLRewritingRules_ValidationMessage);
            }
        }

    }

    #endregion
}
