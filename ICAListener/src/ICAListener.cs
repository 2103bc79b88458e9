using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace ICAListener  
{
    #region Definition of CommandLineParameterAttribute

    [AttributeUsage(AttributeTargets.Field |
                    AttributeTargets.Property)]
    public sealed class CommandLineParameterAttribute : Attribute
    {
        private string _name;
        private string _shortName;

        private bool _requireName = true;

        public CommandLineParameterAttribute()
        {
        }
        
        public bool IsNameValid
        {
            get
            {
                return !String.IsNullOrEmpty(_name);
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public bool IsShortNameValid
        {
            get
            {
                return !String.IsNullOrEmpty(_shortName);
            }
        }
        public string ShortName
        {
            get
            {
                return _shortName;
            }
            set
            {
                _shortName = value;
            }
        }

        public bool RequireName
        {
            get
            {
                return _requireName;
            }
            set
            {
                _requireName = value;
            }
        }

    }

    internal sealed class CommandLineParameterInfo
    {
        // Private Fields
        private MemberInfo _memberInfo;
        private CommandLineParameterAttribute _attribute;

        private string _name;
        private string _shortName;

        private object _value;
        private List<object> _valueCollection;

        // Constructors
        public CommandLineParameterInfo(MemberInfo memberInfo,
                                        CommandLineParameterAttribute attribute)
        {
            if (!CheckType(memberInfo))
            {
                throw new NotSupportedException(
                                String.Format(Properties.Resources.CommandLine_ExceptionParameterTypeNotSupported,
                                              GetMemberType(memberInfo).FullName));
            }

            _memberInfo = memberInfo;
            _attribute = attribute;

            if (_attribute.IsNameValid)
            {
                _name = _attribute.Name;
            }
            else
            {
                _name = memberInfo.Name;
            }

            if (_attribute.IsShortNameValid)
            {
                _shortName = _attribute.ShortName;
            }
        }

        // Public Properties
        public MemberInfo MemberInfo
        {
            get
            {
                return _memberInfo;
            }
        }
        
        public CommandLineParameterAttribute Attribute
        {
            get
            {
                return _attribute;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string ShortName
        {
            get
            {
                return _shortName;
            }
        }
        public bool IsShortNameValid
        {
            get
            {
                return !String.IsNullOrEmpty(_shortName);
            }
        }

        // Public Methods
        public bool SetValue(string valueString)
        {
            object obj = ParseValueString(valueString);
            if (obj == null)
            {
                return false;
            }

            if (GetMemberType(_memberInfo).IsArray)
            {
                if (_valueCollection == null)
                {
                    _valueCollection = new List<object>();
                }
                _valueCollection.Add(obj);
            }
            else
            {
                if (_value != null)
                {
                    return false;
                }
                _value = obj;
            }

            return true;
        }

        public void Apply(object destination)
        {
            if (_value != null)
            {
                SetMemberValue(destination, _value);
            }
            else if (_valueCollection != null)
            {
                Array valueArray = Array.CreateInstance(GetElementType(_memberInfo),
                                                        _valueCollection.Count);
                for (int i = 0; i < _valueCollection.Count; ++i)
                {
                    valueArray.SetValue(_valueCollection[i], i);
                }

                SetMemberValue(destination, valueArray);
            }
        }

        public override string ToString()
        {
            return String.Format("Name = {0}, ShortName = {1}, PropertyName = {2}",
                                Name,
                                IsShortNameValid ? ShortName : "none",
                                MemberInfo.Name);
        }

        // Private Methods
        private object ParseValueString(string valueString)
        {
            Type type = GetElementType(_memberInfo);
            if (type == typeof(string))
            {
                return valueString;
            }
            else if (type == typeof(int))
            {
                return ParseValueStringAsInt(valueString);
            }
            else if (type == typeof(bool))
            {
                return ParseValueStringAsBool(valueString);
            }

            return null;
        }

        private object ParseValueStringAsInt(string valueString)
        {
            int value;
            if (!Int32.TryParse(valueString, out value))
            {
                return null;
            }
            return value;
        }

        private object ParseValueStringAsBool(string valueString)
        {
            bool value;
            if (!Boolean.TryParse(valueString, out value))
            {
                return null;
            }
            return value;
        }

        private void SetMemberValue(object destination, object value)
        {
            if ((_memberInfo.MemberType & MemberTypes.Field) ==
                    MemberTypes.Field)
            {
                ((FieldInfo)_memberInfo).SetValue(destination, value);
            }
            else if ((_memberInfo.MemberType & MemberTypes.Property) ==
                         MemberTypes.Property)
            {
                ((PropertyInfo)_memberInfo).SetValue(destination, value, null);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        // Static Methods
        private static Type GetMemberType(MemberInfo memberInfo)
        {
            if ((memberInfo.MemberType & MemberTypes.Field) ==
                    MemberTypes.Field)
            {
                return ((FieldInfo)memberInfo).FieldType;
            }
            else if ((memberInfo.MemberType & MemberTypes.Property) ==
                        MemberTypes.Property)
            {
                return ((PropertyInfo)memberInfo).PropertyType;
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        private static Type GetElementType(MemberInfo memberInfo)
        {
            Type type = GetMemberType(memberInfo);
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            return type;
        }

        private static bool CheckType(MemberInfo memberInfo)
        {
            Type type = GetElementType(memberInfo);
            if (type == typeof(string) ||
                type == typeof(int) ||
                type == typeof(bool))
            {
                return true;
            }
            return false;
        }
    }
    #endregion

    #region Definition of CommandLineParser

    public sealed class CommandLineParser
    {
        #region Public Methods

        public static void Parse(Object destination,
                                 IEnumerable<string> parameters)
        {
            Helpers.CheckArgument(destination, "destination");
            Helpers.CheckArgument(parameters, "parameters");

            Parse(destination,
                  destination.GetType(),
                  parameters,
                  new List<string>());
        }

        public static void Parse(Type destinationType,
                                 IEnumerable<string> parameters)
        {
            Helpers.CheckArgument(destinationType, "destinationType");
            Helpers.CheckArgument(parameters, "parameters");

            Parse(null,
                  destinationType,
                  parameters,
                  new List<string>());
        }

        public static void Parse(Object destination,
                                 IEnumerable<string> parameters,
                                 ICollection<string> unmatchedParameters)
        {
            Helpers.CheckArgument(destination, "destination");
            Helpers.CheckArgument(parameters, "parameters");
            Helpers.CheckArgument(unmatchedParameters, "unmatchedParameters");


            Parse(destination,
                  destination.GetType(),
                  parameters,
                  unmatchedParameters);
        }

        public static void Parse(Type destinationType,
                                 IEnumerable<string> parameters,
                                 ICollection<string> unmatchedParameters)
        {
            Helpers.CheckArgument(destinationType, "destinationType");
            Helpers.CheckArgument(parameters, "parameters");
            Helpers.CheckArgument(unmatchedParameters, "unmatchedParameters");
            
            Parse(null,
                    destinationType,
                    parameters,
                    unmatchedParameters);
        }

        private static void Parse(Object destination,
                                 Type destinationType,
                                 IEnumerable<string> parameters,
                                 ICollection<string> unmatchedParameters)
        {
            CommandLineParser parser = new CommandLineParser(destination,
                                                             destinationType,
                                                             parameters,
                                                             unmatchedParameters);
            parser.Execute();
        }
        #endregion

        #region Private Methods and Fields
        // Private Fields
        private Object _destination;
        private Type _destinationType;

        private IEnumerable<string> _parameters;

        private ICollection<string> _unmatchedParameters;


        // Parameter information keyed by name and short name.
        private Dictionary<string, CommandLineParameterInfo> _parameterInfoMap =
                new Dictionary<string, CommandLineParameterInfo>(StringComparer.OrdinalIgnoreCase);

        private CommandLineParameterInfo _defaultParameterInfo;

        // Constructors
        private CommandLineParser(Object destination,
                                  Type destinationType,
                                  IEnumerable<string> parameters,
                                  ICollection<string> unmatchedParameters)
        {
            _destination = destination;
            _destinationType = destinationType;
            _parameters = parameters;
            _unmatchedParameters = unmatchedParameters;
        }

        // Private Methods
        private void Execute()
        {
            Initialize();
            Process();
            Apply();
        }

        private void Initialize()
        {
            // Generate parameter member list.
            List<CommandLineParameterInfo> parameterInfoList =
                                new List<CommandLineParameterInfo>();
            {
                foreach (MemberInfo memberInfo in GetMembers())
                {
                    CommandLineParameterAttribute attribute =
                                        GetAttribute(memberInfo);
                    if (attribute == null)
                    {
                        continue;
                    }

                    CommandLineParameterInfo parameterInfo =
                                new CommandLineParameterInfo(memberInfo,
                                                             attribute);
                    parameterInfoList.Add(parameterInfo);
                }
            }

            foreach (CommandLineParameterInfo parameterInfo
                        in parameterInfoList)
            {
                _parameterInfoMap.Add(parameterInfo.Name, parameterInfo);
                if (parameterInfo.IsShortNameValid)
                {
                    _parameterInfoMap.Add(parameterInfo.ShortName, parameterInfo);
                }
                if (!parameterInfo.Attribute.RequireName &&
                    _defaultParameterInfo == null)
                {
                    // Set default parameter infomation.
                    _defaultParameterInfo = parameterInfo;
                }
                TraceMessage("ParameterInfo -> {0}", parameterInfo.ToString());
            }

        }

        private void Process()
        {
            foreach (string parameter in _parameters)
            {
                if (String.IsNullOrEmpty(parameter))
                {
                    continue;
                }

                CommandLineParameterInfo parameterInfo = null;
                string valueString = null;

                if (IsFlag(parameter))
                {
                    string leftString;
                    string rightString;
                    GetFlagElements(parameter,
                                    out leftString,
                                    out rightString);
                    if (_parameterInfoMap.TryGetValue(leftString,
                                                        out parameterInfo))
                    {
                        valueString = rightString;
                    }
                }
                else if (_defaultParameterInfo != null)
                {
                    // Used default parameter.
                    parameterInfo = _defaultParameterInfo;
                    valueString = parameter;
                }

                bool matched = (parameterInfo != null &&
                                !String.IsNullOrEmpty(valueString) &&
                                parameterInfo.SetValue(valueString));
                if (matched)
                {
                    TraceMessage("Matched Parameter -> MemberName = {0}, MemberType = {1}, ValueString = {2}",
                                    parameterInfo.MemberInfo.Name,
                                    parameterInfo.MemberInfo.MemberType.ToString(),
                                    valueString);
                }
                else
                {
                    TraceMessage("Unmatched Parameter -> {0}", parameter);
                    _unmatchedParameters.Add(parameter);
                }
            }
        }

        private void Apply()
        {
            foreach (CommandLineParameterInfo parameterInfo
                        in _parameterInfoMap.Values)
            {
                parameterInfo.Apply(_destination);
            }
            if (_defaultParameterInfo != null)
            {
                _defaultParameterInfo.Apply(_destination);
            }
        }

        private MemberInfo[] GetMembers()
        {
            // we must set flags to get our task done.
            // the flags we set here are:
            // 1) BindingFlags.Public and BindingFlags.NonPublic since we need
            // to get both public and non-public members.
            // 2) BindingFlags.Static or BindingFlags.Instance where depends on
            // what destination object we do.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic;
            flags |= (_destination == null) ? BindingFlags.Static
                                            : BindingFlags.Instance;

            List<MemberInfo> list = new List<MemberInfo>();
            foreach (MemberInfo field in _destinationType.GetFields(flags))
            {
                list.Add(field);
            }
            foreach (MemberInfo property in _destinationType.GetProperties(flags))
            {
                list.Add(property);
            }
            return list.ToArray();
        }

        private static CommandLineParameterAttribute GetAttribute(
                                                MemberInfo memberInfo)
        {
            object[] attributes = memberInfo.GetCustomAttributes(
                                            typeof(CommandLineParameterAttribute),
                                            false);
            if (attributes.Length == 0)
            {
                return null;
            }

            // Here we return the first one even if several attributes are found.
            // This condition will never happen since CommandLineParameterAttribute ISN'T
            // allowed to be specified more than once on the same property or field.
            return attributes[0] as CommandLineParameterAttribute;
        }

        private static bool IsFlag(string parameter)
        {
            if (parameter.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                // Window seems to be slash '/'.
                return true;
            }

            if (parameter.StartsWith("-", StringComparison.OrdinalIgnoreCase))
            {
                // Unix seems to be dash '-'.
                return true;
            }

            return false;
        }

        private static void GetFlagElements(string parameter,
                                            out string left,
                                            out string right)
        {
            // Both ':' and '=' are accepted as the separator between name and value.

            int i = parameter.IndexOf(':', 1);
            int j = parameter.IndexOf('=', 1);
            if (i == -1 || (j != -1 && j < i))
            {
                i = j;
            }

            if (i == -1)
            {
                if (parameter.EndsWith("+", StringComparison.OrdinalIgnoreCase))
                {
                    left = parameter.Substring(1, parameter.Length - 2);
                    right = true.ToString();
                }
                else if (parameter.EndsWith("-", StringComparison.OrdinalIgnoreCase))
                {
                    left = parameter.Substring(1, parameter.Length - 2);
                    right = false.ToString();
                }
                else
                {
                    left = parameter.Substring(1);
                    right = true.ToString();
                }
            }
            else
            {
                left = parameter.Substring(1, i - 1);
                right = parameter.Substring(i + 1);
            }
        }

        private static void TraceMessage(string s)
        {
            LocalDebug.TraceMessage("CommandLineParser - {0}", s);
        }

        private static void TraceMessage(string s, params object[] args)
        {
            TraceMessage(String.Format(s, args));
        }


        #endregion
    }
    #endregion

    #region Definition of LocalDebug
    internal static class LocalDebug
    {
        #region Internal Methods

        public static void TraceError(string s)
        {
            Trace("Error - " + s);
        }
        public static void TraceError(string format, params object[] args)
        {
            TraceError(String.Format(format, args));
        }

        public static void TraceMessage(string s)
        {
            Trace(s);
        }
        public static void TraceMessage(string format, params object[] args)
        {
            TraceMessage(String.Format(format, args));
        }



        #endregion

        #region Private Methods and Fields
        private readonly static string _prefix =
            String.Format("{0}: ", Assembly.GetExecutingAssembly().GetName().Name);

        private static void Trace(string s)
        {
#if DEBUG
            Debug.WriteLine(_prefix + s);
#endif
        }

        #endregion

    }
    #endregion

    #region Internal Helpers
    internal static class Helpers
    {
        public static void CheckArgument(Object paramValue, string paramName)
        {
            if (paramValue == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void CheckArgument(string paramValue, string paramName)
        {
            if (paramValue == null)
            {
                throw new ArgumentNullException(paramName);
            }

            if (paramValue.Length == 0)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
        }

    }
    #endregion

}
