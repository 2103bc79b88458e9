/*
 * Walks IList values in the provider's path model and lets callers insert, replace and reorder
 * their elements through 1-based index strings. ResolvePath visits the list itself when the path
 * queue is empty, then enqueues "*" if the visitor recurses. Utilities.Filter consumes one path
 * element to pick element indices, and each match goes to Utilities.ResolveUnknownObject with the
 * external form from ExternalObject. Index writes go through MoveItemAction and value writes
 * through ReplacePSObject, and both convert input to the list's element type. ExternalIndex adds
 * one to an internal index, and InternalIndex subtracts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Obrotro.GroupPolicy.PowerShellProvider.PathWalking
{
    internal static class ListExtensions
    {
        /// <summary>
        /// An empty queue means this list is the target. It is reported with its name and value,
        /// and then "*" is enqueued so the following Filter call expands every element.
        /// </summary>
        public static void ResolvePath(this IList list, string parentPath, string name, Queue<string> path, ModelVisitor visitor)
        {
            string newPath = System.IO.Path.Combine(parentPath, name);
            if (path.Count == 0)
            {
                Utilities.Process<IList, object>(parentPath, name, visitor, list, new { Name = name, Value = list });

                if (!visitor.Recurse)
                    return;
                path.Enqueue("*");
            }
            // Elements are keyed by their external index: a three-item list offers "1", "2" and
            // "3", so the path element "2" selects internal index 1 and "*" selects all three.
            var items = Utilities.Filter(path, list.Cast<object>().Select((o, index) => new KeyValuePair<string, int>(ExternalIndex(index), index)));
            foreach (var index in items)
                Utilities.ResolveUnknownObject(list[index], list.ExternalObject(index), newPath, ExternalIndex(index), path, visitor);
        }

        /// <summary>
        /// Strings and value types cannot carry an extra property themselves, so they are wrapped
        /// in a ListItem&lt;T&gt;. Any other element gets an "Index" property whose getter reads
        /// its current position plus one and whose setter moves it.
        /// </summary>
        public static object ExternalObject(this IList list, int index)
        {
            object child = list[index];
            if (Utilities.IsIgnoredType(child.GetType()))
            {
                // The element type is only known at run time, so the closed generic type and its
                // internal (IList, T) constructor are found by reflection.
                var type = typeof(ListItem<>).MakeGenericType(child.GetType());
                var ctor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] {typeof(IList), child.GetType()}, null);
                return ctor.Invoke(new object[] {list, child});
            }
            return Utilities.AttachProperty(child, "Index", () => list.IndexOf(child) + 1, MoveItemAction(list, child));
        }

        /// <summary>
        /// newIndex is 0-based here. A negative value inserts at the front, and a value at or past
        /// Count appends. The returned position comes from IndexOf, which finds the first equal
        /// element if the list holds duplicates.
        /// </summary>
        public static int InsertPSObject(this IList list, int newIndex, object child)
        {
            object converted = Convert(list, child);
            if (newIndex < 0)
                list.Insert(0, converted);
            else if (newIndex >= list.Count)
                list.Add(converted);
            else
                list.Insert(newIndex, converted);
            return list.IndexOf(converted);
        }

        /// <summary>
        /// Takes the external 1-based string. On a two-item list, "3" gives 2, which is at least
        /// Count, so the value is appended; "0" gives -1, so it is inserted at the front.
        /// </summary>
        public static void ReplacePSObject(this IList list, string index, object child)
        {
            int iIndex = InternalIndex(index);
            if (iIndex < 0 || iIndex >= list.Count)
                InsertPSObject(list, iIndex, child);
            else
                list[iIndex] = Convert(list, child);
        }

        /// <summary>
        /// The returned setter captures the list and the element, so each call finds the element's
        /// position at that moment. Example: the element at internal 0 with the value 3 gives
        /// target 2; the element is removed first, so 2 refers to the shortened list, and
        /// InsertPSObject clamps it.
        /// </summary>
        internal static Action<int> MoveItemAction(IList list, object child)
        {
            return delegate(int newIndex)
            {
                --newIndex; // To have 0-based indexing.
                int originalIndex = list.IndexOf(child);
                if (originalIndex == newIndex)
                    return; // That was easy.
                if (originalIndex < 0)
                    list.Insert(newIndex, child);
                else
                {
                    list.RemoveAt(originalIndex);
                    list.InsertPSObject(newIndex, child);
                }
            };
        }

        /// <summary>
        /// Uses the current UI culture; internal 0 becomes "1".
        /// </summary>
        public static string ExternalIndex(this int i)
        {
            return (i + 1).ToString(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Parses through Utilities.Convert&lt;int&gt;, so "1" becomes 0.
        /// </summary>
        public static int InternalIndex(this string i)
        {
            return Utilities.Convert<int>(i) - 1;
        }

        /// <summary>
        /// List&lt;string&gt; gives string; a list type with no generic arguments gives object.
        /// </summary>
        public static Type GetValueType(this IList list)
        {
            return list.GetType().GetGenericArguments().SingleOrDefault() ?? typeof (object);
        }

        /// <summary>
        /// Input written from PowerShell, such as the string "5" for a List&lt;int&gt;, becomes the
        /// element type through Utilities.Convert.
        /// </summary>
        private static object Convert(IList list, object child)
        {
            return Obrotro.GroupPolicy.PowerShellProvider.Utilities.Convert(list.GetValueType(), child);
        }
    }

    /// <summary>
    /// Wraps a string or value-type list element so it can be shown with Index and Value properties
    /// that write back into the owning list.
    /// </summary>
    public class ListItem
    {
        internal IList _list;
        /// <summary>
        /// The element is located by IndexOf on this value, so equal elements resolve to the first
        /// match.
        /// </summary>
        private object _item;

        internal ListItem(IList list, object item)
        {
            _list = list;
            _item = item;
        }

        public int Index
        {
            // Reads 0 when the value is no longer in the list, because IndexOf returns -1.
            get { return _list.IndexOf(_item) + 1; }
            set { ListExtensions.MoveItemAction(_list, _item)(value); }
        }

        public object Value
        {
            get { return _item; }
            set
            {
                // The position is looked up with the old value before _item changes. If the value
                // is gone, -1 becomes "0", then -1 again, and the new value is inserted at the
                // front.
                _list.ReplacePSObject(ListExtensions.ExternalIndex(_list.IndexOf(_item)), value);
                _item = value;
            }
        }
    }

    /// <summary>
    /// Typed view whose Value hides the base property and casts to T.
    /// </summary>
    public class ListItem<T> : ListItem
    {
        internal ListItem(IList list, T item) : base(list, item) {}

        public new T Value
        {
            get { return (T) base.Value; }
            set { base.Value = value; }
        }
    }
}
