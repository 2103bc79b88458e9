/*
 * Binds command-line arguments onto the properties of a destination object that carry
 * CommandLineParameterAttribute, and can also split a raw command-line string into arguments
 * through the Windows CommandLineToArgvW call. Parse builds a private parser whose Execute runs
 * three steps in a fixed order. Initialize indexes the attributed properties by long and short
 * name. Process sorts each trimmed argument into matched, unmatched or invalid while handing
 * values to the parameter information objects. Apply then writes those objects' values to the
 * destination, and the three lists filled in Process are returned in a CommandLineParserResults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine
{
    public sealed class CommandLineParser
    {
        /// <summary>
        /// Filled only by Process, and Parse hands these same list instances to the result object;
        /// every argument left after trimming lands in exactly one of the three.
        /// </summary>
        private readonly List<string> _matchedParameters = new List<string>();
        private readonly List<string> _unmatchedParameters = new List<string>();
        private readonly List<string> _invalidParameters = new List<string>();

        /// <summary>
        /// Keyed case-insensitively by long name and, when valid, by short name too, so "/Out" and
        /// "/out" find the same entry and one parameter may sit under two keys.
        /// </summary>
        private readonly Dictionary<string, CommandLineParameterInformation> _parameterInfoMap =
            new Dictionary<string, CommandLineParameterInformation>(StringComparer.OrdinalIgnoreCase);

        private readonly object _destination;
        private readonly Type _destinationType;
        private readonly IEnumerable<string> _parameters;
        /// <summary>
        /// The first enumerated attributed property whose attribute does not require a name; it
        /// receives every argument that is not a flag. Stays null when there is no such property.
        /// </summary>
        private CommandLineParameterInformation _defaultParameterInfo;

        /// <summary>
        /// Both inputs are checked for null before any reflection work; the returned object exposes
        /// the parser's own lists.
        /// </summary>
        public static CommandLineParserResults Parse(object destination, IEnumerable<string> parameters)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var parser = new CommandLineParser(destination, parameters);
            parser.Execute();

            return new CommandLineParserResults
            {
                MatchedParameters = parser._matchedParameters,
                UnmatchedParameters = parser._unmatchedParameters,
                InvalidParameters = parser._invalidParameters
            };
        }

        /// <summary>
        /// Blank input returns an empty array without calling into Windows. Otherwise the native
        /// buffer is read string by string and released in the finally block even if reading
        /// throws. The result is trimmed and filtered the same way as arguments given to Parse.
        /// </summary>
        public static string[] CreateCommandLineParameters(string commandLine)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException("commandLine");
            }

            commandLine = commandLine.Trim();
            if (commandLine.Length == 0)
            {
                return new string[0];
            }

            var list = new List<string>();
            var argv = IntPtr.Zero;
            try
            {
                int argCount;
                argv = NativeMethods.CommandLineToArgvW(commandLine, out argCount);
                // Only the first string pointer is read; each later string is reached by stepping
                // past the previous one plus its null terminator. Example: "ab" is 4 bytes in
                // UTF-16 plus 2 for the terminator, so the pointer moves 6 bytes.
                var argPointer = Marshal.ReadIntPtr(argv);
                for (var i = 0; i < argCount; i++)
                {
                    var argument = Marshal.PtrToStringUni(argPointer) ?? string.Empty;
                    list.Add(argument);
                    var byteCount = Encoding.Unicode.GetByteCount(argument) + Encoding.Unicode.GetByteCount(new char[1]);
                    argPointer = (IntPtr)(argPointer.ToInt64() + byteCount);
                }
            }
            finally
            {
                if (argv != IntPtr.Zero)
                {
                    NativeMethods.LocalFree(argv);
                }
            }

            return TrimParameters(list).ToArray();
        }

        private CommandLineParser(object destination, IEnumerable<string> parameters)
        {
            _destination = destination;
            _destinationType = destination.GetType();
            // TrimParameters returns a deferred query, so trimming and filtering run when Process
            // enumerates it.
            _parameters = TrimParameters(parameters);
        }

        /// <summary>
        /// Process needs the name map built by Initialize, and Apply writes to the destination only
        /// after every argument has been handled.
        /// </summary>
        private void Execute()
        {
            Initialize();
            Process();
            Apply();
        }

        private void Initialize()
        {
            var parameterInfoCollection = (from propertyInfo in GetProperties()
                let attribute =
                    propertyInfo.GetCustomAttributes(typeof(CommandLineParameterAttribute), false).
                        FirstOrDefault() as CommandLineParameterAttribute
                where attribute != null
                select new CommandLineParameterInformation(propertyInfo, attribute));
            foreach (var parameterInfo in parameterInfoCollection)
            {
                // Dictionary.Add throws on a repeated key, so long and short names must be unique
                // across all attributed properties, ignoring case.
                _parameterInfoMap.Add(parameterInfo.Name, parameterInfo);
                if (parameterInfo.IsShortNameValid)
                {
                    _parameterInfoMap.Add(parameterInfo.ShortName, parameterInfo);
                }
                // Only the first property without a required name becomes the default; later ones
                // can still be reached by name.
                if (!parameterInfo.Attribute.IsNameRequired && _defaultParameterInfo == null)
                {
                    _defaultParameterInfo = parameterInfo;
                }
                Trace.WriteLine(string.Format("CommandLineParser - ParameterInfo -> {0}", parameterInfo));
            }
        }

        private void Process()
        {
            foreach (var parameter in _parameters)
            {
                string name;
                string flagValue;
                bool isFlag;
                // An argument is invalid when it is a lone "/" or "-", or a flag whose name trims
                // to empty.
                if (!ParseParameter(parameter, out isFlag, out name, out flagValue))
                {
                    Trace.WriteLine(string.Format("CommandLineParser - Invalid Parameter -> Parameter = {0}", parameter));
                    _invalidParameters.Add(parameter);
                }
                else
                {
                    CommandLineParameterInformation commandLineParameterInformation = null;
                    var valueString = string.Empty;
                    if (isFlag)
                    {
                        // An unknown flag name leaves the information null, so the argument is
                        // recorded as unmatched.
                        if (_parameterInfoMap.TryGetValue(name, out commandLineParameterInformation))
                        {
                            valueString = flagValue;
                        }
                    }
                    else if (_defaultParameterInfo != null)
                    {
                        // A non-flag argument is passed whole to the default parameter; without a
                        // default it is recorded as unmatched.
                        commandLineParameterInformation = _defaultParameterInfo;
                        valueString = parameter;
                    }

                    // Matched only when a parameter was found and its SetValue returned true.
                    var isMatched = commandLineParameterInformation != null && commandLineParameterInformation.SetValue(valueString);
                    var resultText = isMatched ? "Matched Parameter" : "Unmatched Parameter";
                    // Trace output falls back to the raw name and typeof(void) when no parameter
                    // was found.
                    var propertyName = commandLineParameterInformation == null ? name : commandLineParameterInformation.PropertyInfo.Name;
                    var type = commandLineParameterInformation == null ? typeof(void) : commandLineParameterInformation.PropertyInfo.PropertyType;
                    Trace.WriteLine(string.Format("CommandLineParser - {0} -> PropertyName = {1}, PropertyType = {2}, ValueString = {3}",
                        resultText, propertyName, type, valueString));

                    if (isMatched)
                    {
                        _matchedParameters.Add(parameter);
                    }
                    else
                    {
                        _unmatchedParameters.Add(parameter);
                    }
                }
            }
        }

        private void Apply()
        {
            // A parameter stored under both a long and a short name is visited once per key, and
            // the default parameter's Apply runs once more after the loop.
            foreach (var commandLineParameterInformation in _parameterInfoMap.Values)
            {
                commandLineParameterInformation.Apply(_destination);
            }
            if (_defaultParameterInfo != null)
            {
                _defaultParameterInfo.Apply(_destination);
            }
        }

        private static IEnumerable<string> TrimParameters(IEnumerable<string> parameters)
        {
            // Trims each argument and drops any that become empty, so ParseParameter can read
            // parameter[0] without an index error.
            return from parameter in parameters
                select TrimParameterString(parameter) into trimmed
                where !string.IsNullOrEmpty(trimmed)
                select trimmed;
        }

        private static string TrimParameterString(string parameterString)
        {
            // The empty array makes TrimStart remove leading whitespace, while TrimEnd removes
            // only carriage returns and line feeds. For example, "  /a:1 \r\n" becomes "/a:1 " and
            // keeps its trailing space.
            return parameterString.TrimStart(new char[0]).TrimEnd(new[] { '\n', '\r' });
        }

        private IEnumerable<PropertyInfo> GetProperties()
        {
            // Searches non-public as well as public instance properties.
            return _destinationType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static bool ParseParameter(string parameter, out bool isFlag, out string name, out string value)
        {
            isFlag = false;
            name = null;
            value = null;
            // A leading '/' or '-' marks a flag. Anything else is a positional value whose trimmed
            // text is used only as a name in trace output.
            if (parameter[0] == '/' || parameter[0] == '-')
            {
                if (parameter.Length < 2)
                {
                    return false;
                }
                if (!GetFlagElements(parameter, out name, out value))
                {
                    return false;
                }
                isFlag = true;
            }
            else
            {
                name = parameter.Trim();
            }
            return true;
        }

        private static bool GetFlagElements(string parameter, out string name, out string value)
        {
            // The search starts at index 1 so the prefix is never taken as a separator. The first
            // ':' or '=' splits name from value and takes precedence over a trailing sign, so
            // "/a=b+" gives name "a" and value "b+".
            var separatorIndex = parameter.IndexOfAny(FlagSeparators, 1);
            if (separatorIndex == -1)
            {
                // Without a separator, a trailing '+' or '-' becomes the text of true or false:
                // "-v+" gives name "v" and value "True", while "/verbose" gives an empty value.
                if (parameter.EndsWith("+", StringComparison.OrdinalIgnoreCase))
                {
                    name = parameter.Substring(1, parameter.Length - 2);
                    value = true.ToString();
                }
                else if (parameter.EndsWith("-", StringComparison.OrdinalIgnoreCase))
                {
                    name = parameter.Substring(1, parameter.Length - 2);
                    value = false.ToString();
                }
                else
                {
                    name = parameter.Substring(1);
                    value = string.Empty;
                }
            }
            else
            {
                name = parameter.Substring(1, separatorIndex - 1);
                value = parameter.Substring(separatorIndex + 1);
            }
            name = name.Trim();

            // Flags whose name trims to nothing, such as "/+" or "/:x", are rejected.
            return name.Length != 0;
        }

        private static readonly char[] FlagSeparators = { ':', '=' };
    }
}
