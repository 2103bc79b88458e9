/*
 * Encodes a resource key and its arguments into one marker string, and later turns such strings
 * back into formatted, localized text. Tokenize escapes commas and closing parentheses so that
 * Lookup can split on the separator safely. Nested markers are resolved recursively.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Obrotro.GroupPolicy.Filters
{
    public static class FilterStringTable
    {
        private const string Prefix = "#(Filter: ";

        private const string Suffix = ")";

        private const string Separator = " , ";

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string Lookup(string toLookup)
        {
            // Text that is not wrapped in the marker passes through unchanged, which also ends the
            // recursion for plain arguments.
            if (!toLookup.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase) ||
                !toLookup.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase))
            {
                return toLookup;
            }

            var original = toLookup.Substring(Prefix.Length, toLookup.Length - Prefix.Length - Suffix.Length);

            try
            {
                // Escaped commas appear as "\," and never match " , ", so arguments that contain
                // commas or nested markers stay whole.
                var tokens = original.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

                // Each token is unescaped and then looked up again, so an argument that is itself
                // a marker is localized first.
                var lookedUp = tokens.Select(s => Lookup(Unescape(s)));

                // The first token names the format resource; for "#(Filter: OUSynopsis , Allow ,
                // Sales)" it is OUSynopsis, formatted with Allow and Sales.
                var format = (string)typeof(Resources.Strings.Raw).GetProperty(lookedUp.First()).GetValue(null, null);

                return Resources.Strings.Format(format, lookedUp.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                // Any failure, such as an unknown key or bad format, falls back to the inner text
                // without the marker.
                Trace.WriteLine(ex);

                return original;
            }
        }

        internal static string Tokenize(string token, params string[] args)
        {
            // Tokenize("K", "a,b") gives "#(Filter: K , a\,b)".
            return Prefix + string.Join(Separator, new[] { Escape(token) }.Concat(args.Select(s => Escape(s))).ToArray()) + Suffix;
        }

        private static string Escape(string s)
        {
            return s.Replace(",", "\\,").Replace(")", "\\)");
        }

        private static string Unescape(string s)
        {
            return s.Replace("\\,", ",").Replace("\\)", ")");
        }
    }
}
