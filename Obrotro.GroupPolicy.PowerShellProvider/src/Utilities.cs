/*
 * Shared helpers for the path walkers. They convert PowerShell input to model types and wrap model
 * values in PSObjects that carry Name/Value notes or an extra property. They also filter children
 * by the next path element, hand visits to the visitor in its chosen form, and route unknown
 * objects to the dictionary, list or setting walkers. Filter is where the path queue is consumed,
 * one element per level of descent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Security.Principal;
using Obrotro.GroupPolicy.PowerShellProvider.PathWalking;
using Obrotro.GroupPolicy.PowerShellProvider.Resources;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    static class Utilities
    {
        public static object CreateNamedObject(object obj, string name)
        {
            // A property-only object with Name and Value notes, with obj stored as given.
            return new PSObject {Properties = {new PSNoteProperty("Name", name), new PSNoteProperty("Value", obj)}};
        }

        /// <summary>
        /// Strings and value types get a new PSObject holding a Value note, while other objects are
        /// wrapped so their own members stay visible. Both then gain an ActionProperty with the
        /// given name.
        /// </summary>
        public static PSObject AttachProperty<T>(object obj, string name, Func<T> getter, Action<T> setter)
        {
            PSObject props;
            if (IsIgnoredType(obj.GetType()))
            {
                props = new PSObject();
                props.Properties.Add(new PSNoteProperty("Value", obj));
            }
            else
            {
                props = new PSObject(obj);
            }

            props.Properties.Add(new ActionProperty<T>(name, getter, setter));
            return props;
        }

        public static T Convert<T>(object value)
        {
            return (T) Convert(typeof (T), value);
        }

        /// <summary>
        /// Works in order: unwrap, null stays null, an assignable value is returned as the same
        /// instance, and string targets use ToString. Anything else goes through the type's
        /// TypeDescriptor converter, so "3" to int gives 3. A FormatException for an enum target is
        /// replaced by a message that lists the enum's names.
        /// </summary>
        public static object Convert(Type destination, object value)
        {
            value = UnwrapPSObject(value);
            if (value == null)
                return null;
            if (destination.IsAssignableFrom(value.GetType()))
                return value;

            if (destination == typeof (string))
                return value.ToString();

            try
            {
                var converter = TypeDescriptor.GetConverter(destination);

                return converter.ConvertFrom(value);
            }
            catch (FormatException)
            {
                if (!destination.IsEnum)
                    throw;

                throw new FormatException(Strings.ErrorEnumConversionFailed(value.ToString(), destination.FullName, String.Join(", ", Enum.GetNames(destination))));
            }
        }

        /// <summary>
        /// A ScriptBlock is invoked and its results unwrapped. Exactly one result returns that
        /// object, and zero or several return an object[], which is empty for zero. Any other
        /// PSObject yields its BaseObject.
        /// </summary>
        public static object UnwrapPSObject(object value)
        {
            var scriptBlock = value as ScriptBlock;
            if (scriptBlock != null)
            {
                var values = scriptBlock.Invoke().Select(o => o.BaseObject);
                return values.Count() != 1 ? values.ToArray() : values.First();
            }

            var psValue = value as PSObject;
            return psValue == null ? value : psValue.BaseObject;
        }

        /// <summary>
        /// Dequeues one element, treating null or empty as "*", and matches keys case-insensitively
        /// with PowerShell wildcards. A wildcard that matches nothing returns an empty list. A
        /// plain name that matches nothing throws, and the type depends on what remains after the
        /// dequeue: ["Foo","Bar","Baz"] leaves 2, so DirectoryNotFoundException; ["Foo","Bar"]
        /// leaves 1, so FileNotFoundException.
        /// </summary>
        public static IEnumerable<T> Filter<T>(Queue<string> path, IEnumerable<KeyValuePair<string, T>> items)
        {
            string pathElement = path.Dequeue();
            if (string.IsNullOrEmpty(pathElement))
                pathElement = "*";

            var result = new List<T>();
            var pattern = new WildcardPattern(pathElement, WildcardOptions.Compiled | WildcardOptions.IgnoreCase);
            // The items are copied to an array first, so the source sequence is enumerated only
            // once.
            foreach (var child in items.ToArray())
            {
                if (pattern.IsMatch(child.Key))
                    result.Add(child.Value);
            }
            if (result.Count == 0 && !WildcardPattern.ContainsWildcardCharacters(pathElement))
                throw path.Count() > 1 ? new System.IO.DirectoryNotFoundException() : (Exception) new System.IO.FileNotFoundException();

            return result;
        }

        /// <summary>
        /// The visitor's Target chooses whether it receives the external form or the model object;
        /// the type arguments only shape the call.
        /// </summary>
        public static void Process<T, U>(string parentPath, string name, ModelVisitor visitor, T modelObject, U externalForm)
        {
            if (visitor.Target == ResolvePathTarget.ExternalObject)
                visitor.Process(parentPath, name, externalForm);
            else
                visitor.Process(parentPath, name, modelObject);
        }

        /// <summary>
        /// The dictionary check comes first, so a type that implements both IDictionary and IList
        /// takes the dictionary walk. Everything else, including strings and value types, becomes a
        /// setting item, where recursion stops for those scalars.
        /// </summary>
        public static void ResolveUnknownObject(object child, object external, string parentPath, string name, Queue<string> path, ModelVisitor visitor)
        {
            var dictionary = child as IDictionary;
            if (dictionary != null)
            {
                dictionary.ResolvePath(parentPath, name, path, visitor);
            }
            else
            {
                var list = child as IList;
                if (list != null)
                    list.ResolvePath(parentPath, name, path, visitor);
                else
                    SettingExtensions.ResolveSettingItem(child, external, parentPath, name, path, visitor);
            }
        }

        /// <summary>
        /// True for string and every value type, including enums and structs.
        /// </summary>
        public static bool IsIgnoredType(Type t)
        {
            return t == typeof(string) || t.IsValueType;
        }
    }
}
