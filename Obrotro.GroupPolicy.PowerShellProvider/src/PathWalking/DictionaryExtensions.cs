/*
 * Lets the path walker descend into any IDictionary found in the model and expose its entries as
 * items. ResolvePath matches path segments against the keys' string forms. It passes each selected
 * value to Utilities.ResolveUnknownObject along with an outward-facing object from ExternalObject.
 * That object carries a settable Key, either through a DictionaryItem wrapper or through a Key
 * property attached to the value. Re-keying and ConvertAndAdd convert keys and values to the
 * dictionary's generic argument types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    internal static class DictionaryExtensions
    {
        public static void ResolvePath(this IDictionary dictionary, string parentPath, string name, Queue<string> path, ModelVisitor visitor)
        {
            string itemPath = Path.Combine(parentPath, name);

            // An empty path means the dictionary itself is the target. With Recurse, a "*" segment
            // is queued so that every key is walked next.
            if (path.Count == 0)
            {
                Utilities.Process<IDictionary, object>(parentPath, name, visitor, dictionary,
                    new { Key = name, Value = dictionary });
                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }
            
            // Segments are matched against each key's ToString, while the original key object is
            // kept for the lookup. For example, an int key 5 is selected by the segment "5" and
            // read back as dictionary[5].
            var keys = dictionary.Keys.Cast<object>().Select(k => new KeyValuePair<string, object>(k.ToString(), k));
            var items = Utilities.Filter<object>(path, keys);
            

            foreach (object key in items)
                Utilities.ResolveUnknownObject(dictionary[key], dictionary.ExternalObject(key), itemPath, key.ToString(), path, visitor);
        }

        public static object ExternalObject(this IDictionary dictionary, object key)
        {
            var child = dictionary[key];
            // Null and ignored-type values, which are not walked as objects, are wrapped in a
            // DictionaryItem that exposes Key and Value. Other values get a Key property attached
            // to the value itself.
            if (child == null || Utilities.IsIgnoredType(child.GetType()))
            {
                // A non-generic dictionary such as Hashtable has no generic arguments, so it is
                // treated as object-to-object.
                var types = dictionary.GetType().GetGenericArguments();
                if (types.Length == 0)
                    types = new[] { typeof(object), typeof(object) };
                var type = typeof(DictionaryItem<,>).MakeGenericType(types);
                // Finds the internal (IDictionary, TValue) constructor of
                // DictionaryItem<TKey,TValue>.
                var ctor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(IDictionary), types[1] },
                    null);

                return ctor.Invoke(new object[] { dictionary, child });
            }
            else
            {
                // The key is found by searching for the entry that holds this very value, using
                // reference comparison on object. SingleOrDefault throws if the same value is
                // stored under more than one key.
                Func<object> getKey = () => dictionary.Keys.Cast<object>().SingleOrDefault(k => dictionary[k] == child);
                Action<object> setKey = newKey =>
                {
                    var oldKey = getKey();
                    if (getKey() != null)
                        dictionary.Remove(oldKey);
                    // Re-keying removes the old entry and stores the same value under the new key,
                    // converted to the dictionary's key type.
                    dictionary.ConvertAndAdd(newKey, child);
                };
                
                return Utilities.AttachProperty(child, "Key", getKey, setKey);
            }
        }

        public static bool ContainsKey(this IDictionary dictionary, object key)
        {
            // The key is converted to the dictionary's first generic argument before the lookup,
            // so it is compared in the dictionary's own key type.
            var keyType = dictionary.GetType().GetGenericArguments().FirstOrDefault();
            return dictionary.Contains(Utilities.Convert(keyType, key));
        }

        public static Type GetKeyType(this IDictionary dictionary)
        {
            return dictionary.GetType().GetGenericArguments().ElementAtOrDefault(0) ?? typeof(object);
        }

        public static Type GetValueType(this IDictionary dictionary)
        {
            return dictionary.GetType().GetGenericArguments().ElementAtOrDefault(1) ?? typeof(object);
        }

        public static void ConvertAndAdd(this IDictionary dictionary, object key, object value)
        {
            key = Utilities.Convert(dictionary.GetKeyType(), key);
            value = Utilities.Convert(dictionary.GetValueType(), value);
            // The indexer adds a new entry or overwrites an existing one, so an existing key is
            // replaced rather than raising an error.
            dictionary[key] = value;
        }
    }


    /// <summary>
    /// Stands in for a dictionary entry whose value is null or of an ignored type, giving it a
    /// readable and writable Key and Value. The entry is located by its value each time rather than
    /// stored.
    /// </summary>
    public class DictionaryItem
    {
        internal DictionaryItem(IDictionary dict, object item)
        {
            _dict = dict;
            _item = item;
        }

        public object Key
        {
            get
            {
                // The values wrapped here are strings and value types, so the entry is found by
                // equal value; Single throws when no key, or more than one key, holds it.
                return _dict.Keys.Cast<object>().Single(k => Equals(_dict[k], _item));
            }
            set
            {
                // Removes the current entry, then adds the value under the new key after
                // conversion.
                var key = Key;
                if (key != null)
                    _dict.Remove(Key);
                _dict.ConvertAndAdd(value, _item);
            }
        }
        public object Value
        {
            get
            {
                return _item;
            }
            set
            {
                // The key must be read before _item changes. The Key getter searches for the
                // current _item, so afterwards it would look for the new value instead.
                var key = Key;
                _item = value;
                _dict.ConvertAndAdd(key, value);
            }
        }

        internal IDictionary _dict;
        private object _item;
    }

    /// <summary>
    /// A typed view over DictionaryItem that hides Key and Value with TKey and TValue versions,
    /// casting the untyped base values.
    /// </summary>
    public class DictionaryItem<TKey, TValue> : DictionaryItem
    {
        internal DictionaryItem(IDictionary dict, TValue item)
            : base(dict, item)
        {}

        public new TKey Key
        {
            get
            {
                return (TKey)base.Key;
            }
            set
            {
                base.Key = value;
            }
        }
        
        public new TValue Value
        {
            get
            {
                return (TValue)base.Value;
            }
            set
            {
                base.Value = value;
            }
        }
    }
}
