/*
 * Returns the dictionary's value for a key, or the value type's default when TryGetValue finds no
 * entry.
 */
using System.Collections.Generic;

namespace Obrotro.GroupPolicy.DataModel
{
    internal static class DictionaryExtensions
    {
        public static U ValueOrDefault<T, U>(this IDictionary<T, U> dictionary, T key)
        {
            U value;
            dictionary.TryGetValue(key, out value);
            return value;
        }
    }
}
