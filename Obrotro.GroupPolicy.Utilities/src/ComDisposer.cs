using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Collects the COM objects handed out by the policy engine and releases them, last first,
    /// when disposed. Objects that are not COM objects are kept but not released.
    /// </summary>
    public sealed class ComDisposer : IDisposable
    {
        private readonly List<object> _objects = new List<object>();

        /// <summary>
        /// Tracks the object and returns it; null is returned as it is.
        /// </summary>
        public T Add<T>(T obj)
        {
            if (obj != null)
            {
                _objects.Add(obj);
            }
            return obj;
        }

        /// <summary>
        /// Enumerates a COM collection, tracking the collection and each item it yields. A null
        /// collection yields nothing.
        /// </summary>
        public IEnumerable<T> Unwrap<T>(object comCollection)
        {
            var items = Add(comCollection) as IEnumerable;
            if (items == null)
            {
                yield break;
            }
            foreach (object item in items)
            {
                yield return (T)Add(item);
            }
        }

        public void Dispose()
        {
            for (int i = _objects.Count - 1; i >= 0; --i)
            {
                if (Marshal.IsComObject(_objects[i]))
                {
                    Marshal.ReleaseComObject(_objects[i]);
                }
            }
            _objects.Clear();
        }
    }
}
