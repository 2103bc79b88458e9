using System.Collections.Generic;

namespace Obrotro.GroupPolicy
{
    /// <summary>
    /// The framework's read-only dictionary wrapper, placed where the group-policy namespaces find
    /// it without importing System.Collections.ObjectModel.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}
