/*
 * Keeps two linked views of one list: Values, a TransactionalCollection of SID strings stored in a
 * TransactionalPropertyBag, and DisplayValues, an ObservableCollection of account names. ConvUtils
 * converts between the two. A change to Values is mirrored as names in DisplayValues, and a change
 * made through AddUser or RemoveUser is mirrored back as SIDs in Values. Two boolean flags stop
 * each handler from reacting to the edits the other one makes. The constructor wires up both
 * handlers and fills DisplayValues from the initial SIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.GroupPolicy.Utilities.Transactions;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using Obrotro.ShadowPolicyUI;

namespace Obrotro.ICAPolicies
{
    public sealed class ShadowDenyList : INotifyPropertyChanged
    {
        ObservableCollection<string> _displayValues = new ObservableCollection<string>();
        TransactionalPropertyBag _properties;

        public ShadowDenyList(TransactionalCollection<string> initialValues)
        {
            _properties = new TransactionalPropertyBag(this);
            _properties.Preparing += (s, e) => { this.Validate(); };
            // Values has no setter, so this is the only place the collection is stored.
            // OnInitialize then reads it back through the bag in order to subscribe to it.
            _properties.Set(() => this.Values, initialValues);
            OnInitialize();
            // A Reset is replayed while enableValuesChangedHandler is still true, so DisplayValues
            // is refilled with one converted name per initial SID. The display handler ignores
            // these edits because its flag is false at this point.
            Values_CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // Values_CollectionChanged leaves the display flag set to true, so it is switched off
            // again here. After construction, direct edits to DisplayValues are ignored until
            // AddUser, RemoveUser or a later Values change turns the flag back on.
            this.enableDisplayValuesChangedHandler = false;
        }

        public StateDefault State
        {
            get { return _properties.Get(() => State); }
            set { _properties.Set(() => State, value); }
        }

        public TransactionalCollection<string> Values
        {
            get { return _properties.Get(() => this.Values); }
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

        void OnInitialize()
        {
            //
            // Transactional collections do not support collectionchanged; work it locally
            //
            Values.InternalCollectionChanged += new NotifyCollectionChangedEventHandler(Values_CollectionChanged);
            // Edits to DisplayValues are sent to Values through this handler, but only while
            // enableDisplayValuesChangedHandler is true.
            _displayValues.CollectionChanged += new NotifyCollectionChangedEventHandler(_displayValues_CollectionChanged);
        }

        /// <summary>
        /// Each flag is cleared while the opposite handler writes, so that a write is not mapped
        /// straight back into the collection it came from.
        /// </summary>
        bool enableValuesChangedHandler = true;
        bool enableDisplayValuesChangedHandler = false;

        /// <summary>
        /// Converts name edits in DisplayValues into SID edits in Values. On Add, a SID already
        /// present is skipped, so adding the same account twice leaves a single entry. On Remove,
        /// the SID is removed only if Values contains it.
        /// </summary>
        void _displayValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (this.enableDisplayValuesChangedHandler)
                {
                    // Stops Values_CollectionChanged from turning the SID edits made below back
                    // into names.
                    this.enableValuesChangedHandler = false;
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            String sid;
                            Trace.WriteLine("_displayValues_CollectionChanged: Add");
                            foreach (string newItem in e.NewItems)
                            {
                                sid = ConvUtils.ConvertName2SidString(newItem);
                                if (!Values.Contains(sid))
                                {
                                    Values.Add(sid);
                                }
                            }
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            String removedSid;
                            Trace.WriteLine("_displayValues_CollectionChanged: Remove");
                            foreach (string oldItem in e.OldItems)
                            {
                                removedSid = ConvUtils.ConvertName2SidString(oldItem);
                                if (Values.Contains(removedSid))
                                {
                                    Trace.WriteLine("_displayValues_CollectionChanged: Removing UserName: " + oldItem);
                                    Values.Remove(removedSid);
                                }
                            }
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            String sidNew;
                            Trace.WriteLine("_displayValues_CollectionChanged: Reset");
                            Values.Clear();
                            foreach (string item in Values)
                            {
                                sidNew = ConvUtils.ConvertName2SidString(item);
                                Values.Add(sidNew);
                            }
                            break;
                    }
                    this.enableValuesChangedHandler = true;
                }
            }
            catch (Exception ex)
            {
                // A name that maps to no account is traced and reaches the caller of AddUser or
                // RemoveUser; Values changes reach the display list again.
                Trace.WriteLine(ex.Message + ": " + ex.Source);
                this.enableValuesChangedHandler = true;
                throw;
            }
        }

        /// <summary>
        /// Converts SID edits in Values into name edits in DisplayValues. On Add, a name already
        /// listed is skipped, so two SIDs that convert to the same name give one display entry. On
        /// Remove, the converted name is dropped if present. On Reset, the whole list is rebuilt
        /// from Values in order.
        /// </summary>
        void Values_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (this.enableValuesChangedHandler)
                {
                    // Keeps the display handler from sending these name edits back into Values.
                    this.enableDisplayValuesChangedHandler = false;
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            String userName;
                            foreach (string newItem in e.NewItems)
                            {
                                userName = ConvUtils.ConvertSidString2Name(newItem);
                                if (!_displayValues.Contains(userName))
                                {
                                    _displayValues.Add(userName);
                                }
                            }
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            String removedUserName;
                            foreach (string oldItem in e.OldItems)
                            {
                                removedUserName = ConvUtils.ConvertSidString2Name(oldItem);
                                if (_displayValues.Contains(removedUserName))
                                {
                                    _displayValues.Remove(removedUserName);
                                }
                            }
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            String resetUserName;
                            _displayValues.Clear();
                            foreach (string item in Values)
                            {
                                resetUserName = ConvUtils.ConvertSidString2Name(item);
                                _displayValues.Add(resetUserName);
                            }
                            break;

                    }
                    this.enableDisplayValuesChangedHandler = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and not rethrown, so a SID that cannot be converted does not
                // reach the code that changed Values.
                Trace.WriteLine(ex.Message + ": " + ex.Source);
            }
        }

        /// <summary>
        /// Returns the list instance itself rather than a copy, so bound views receive its
        /// CollectionChanged events.
        /// </summary>
        public ObservableCollection<string> DisplayValues
        {
            get { return _displayValues; }
        }

        /// <summary>
        /// Removes a name, and through the display handler its SID in Values. A null name returns
        /// true with no change, and a name not shown returns false. A conversion failure propagates
        /// to the caller.
        /// </summary>
        public Boolean RemoveUser(String userName)
        {
            if (userName == null)
            {
                return true;
            }
            else
            {
                if (_displayValues.Contains(userName))
                {
                    this.enableDisplayValuesChangedHandler = true;
                    _displayValues.Remove(userName);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds a name, and through the display handler its SID in Values. It returns true for
        /// null, for a new name and for a name already listed; a conversion failure throws to the
        /// caller.
        /// </summary>
        public Boolean AddUser(String userName)
        {
            if (userName == null)
            {
                return true;
            }
            else
            {
                if (!_displayValues.Contains(userName))
                {
                    this.enableDisplayValuesChangedHandler = true;
                    _displayValues.Add(userName);
                }
                return true;
            }
        }
    }
}
