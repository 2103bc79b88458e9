using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace Obrotro.GarbeVio.Tools.PresentationModel.Collections
{
    /// <summary>
    /// Named values that any thread may read and write. The bag is also the lock object its owners
    /// take around compound changes; PropertyChanged is raised on the writing thread, after the
    /// lock is released.
    /// </summary>
    public sealed class ConcurrentPropertyBag : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ConcurrentPropertyBag()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The dispatcher of the thread that created the bag.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Stores the value; true, and PropertyChanged raised, only when it differs from the
        /// stored one.
        /// </summary>
        public bool Set<T>(string name, T value)
        {
            lock (this)
            {
                object current;
                if (_values.TryGetValue(name, out current) ? Equals(current, value) : Equals(default(T), value))
                {
                    return false;
                }
                _values[name] = value;
            }

            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            return true;
        }

        /// <summary>
        /// The stored value, or default(T) when none was set.
        /// </summary>
        public T Get<T>(string name)
        {
            lock (this)
            {
                object value;
                return _values.TryGetValue(name, out value) ? (T)value : default(T);
            }
        }
    }
}
