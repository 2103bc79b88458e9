using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Obrotro.GroupPolicy.Utilities.Transactions
{
    /// <summary>
    /// Holds the property values of one object, keyed by property name, and raises that object's
    /// PropertyChanged when a value changes. Inside a transaction (see TransactionalCommit) the
    /// bag enlists on its first change: committing raises Preparing, where the owner validates,
    /// and a rollback restores the values the bag held before the transaction.
    /// </summary>
    public class TransactionalPropertyBag : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly object _owner;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly List<KeyValuePair<object, PropertyChangedEventHandler>> _handlers = new List<KeyValuePair<object, PropertyChangedEventHandler>>();
        private readonly Enlistment _enlistment;

        public TransactionalPropertyBag() : this(null)
        {
        }

        public TransactionalPropertyBag(object owner)
        {
            _owner = owner;
            _enlistment = new Enlistment(Snapshot, Restore, OnPreparing);
        }

        /// <summary>
        /// Raised when a transaction that changed this bag commits, before the change is final.
        /// An exception thrown by a handler rolls the transaction back.
        /// </summary>
        public event EventHandler Preparing;

        /// <summary>
        /// The value stored under the property's name, or default(T) when none is stored.
        /// </summary>
        public T Get<T>(Expression<Func<T>> property)
        {
            return Get(property, default(T));
        }

        public T Get<T>(Expression<Func<T>> property, T defaultValue)
        {
            object value;
            lock (_values)
            {
                if (!_values.TryGetValue(NameOf(property), out value))
                {
                    return defaultValue;
                }
            }
            return value == null ? default(T) : (T)value;
        }

        public void Set<T>(Expression<Func<T>> property, T value)
        {
            Set(NameOf(property), value);
        }

        /// <summary>
        /// Stores the value; PropertyChanged is raised only when it differs from the value stored
        /// before (or none was stored).
        /// </summary>
        public void Set(string key, object value)
        {
            _enlistment.BeforeChange();
            bool changed;
            lock (_values)
            {
                object old;
                changed = !_values.TryGetValue(key, out old) || !Equals(old, value);
                _values[key] = value;
            }
            if (changed)
            {
                OnPropertyChanged(key);
            }
        }

        public void Clear()
        {
            _enlistment.BeforeChange();
            string[] keys;
            lock (_values)
            {
                keys = _values.Keys.ToArray();
                _values.Clear();
            }
            foreach (string key in keys)
            {
                OnPropertyChanged(key);
            }
        }

        public void AddPropertyChangedHandler(object sender, PropertyChangedEventHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Add(new KeyValuePair<object, PropertyChangedEventHandler>(sender, handler));
            }
        }

        public void RemovePropertyChangedHandler(object sender, PropertyChangedEventHandler handler)
        {
            lock (_handlers)
            {
                int index = _handlers.FindIndex(h => h.Key == sender && h.Value == handler);
                if (index != -1)
                {
                    _handlers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Enumerates a copy of the stored pairs, so the bag may be changed meanwhile.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            lock (_values)
            {
                return _values.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static string NameOf(LambdaExpression property)
        {
            var member = property.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property.", "property");
            }
            return member.Member.Name;
        }

        private void OnPropertyChanged(string key)
        {
            KeyValuePair<object, PropertyChangedEventHandler>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            var args = new PropertyChangedEventArgs(key);
            foreach (var handler in handlers)
            {
                handler.Value(handler.Key, args);
            }
        }

        private void OnPreparing()
        {
            EventHandler preparing = Preparing;
            if (preparing != null)
            {
                preparing(_owner ?? this, EventArgs.Empty);
            }
        }

        private object Snapshot()
        {
            lock (_values)
            {
                return new Dictionary<string, object>(_values);
            }
        }

        private void Restore(object snapshot)
        {
            var saved = (Dictionary<string, object>)snapshot;
            List<string> changed;
            lock (_values)
            {
                changed = _values.Keys.Union(saved.Keys)
                    .Where(k => !_values.ContainsKey(k) || !saved.ContainsKey(k) || !Equals(_values[k], saved[k]))
                    .ToList();
                _values.Clear();
                foreach (var pair in saved)
                {
                    _values.Add(pair.Key, pair.Value);
                }
            }
            changed.ForEach(OnPropertyChanged);
        }
    }
}
