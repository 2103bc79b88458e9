using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    ///    A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
    [DebuggerNonUserCode]
    internal class Strings
    {
        static ResourceManager _resourceManager;
        static CultureInfo _culture;

        Strings() { }

        /// <summary>
        ///    Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resourceManager, null))
                {
                    ResourceManager temp = new ResourceManager("XenAppServerConfigurationConsole.Strings", typeof(Strings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }

        /// <summary>
        ///    Overrides the current thread's CurrentUICulture property for all
        ///    resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }

        public static string Format(string format, params object[] args)
        {
            return string.Format(Culture, format, args);
        }

        public static string CanNotUseWith(string useParam, string withParam, string overrideMessage)
        {
            return Format(Raw.CanNotUseWith, useParam, withParam, overrideMessage);
        }

        public static string CanOnlyUseWhen(string parentParamName, string parentParamValue, string childParamName, string overrideMessage)
        {
            return Format(Raw.CanOnlyUseWhen, parentParamName, parentParamValue, childParamName, overrideMessage);
        }

        public static string CommandLineValues(string commandLine)
        {
            return Format(Raw.CommandLineValues, commandLine);
        }

        public static string Confirm
        {
            get { return Raw.Confirm; }
        }

        public static string Confirm_Yes
        {
            get { return Raw.Confirm_Yes; }
        }

        public static string CopyrightNotice(string copyrightYears)
        {
            return Format(Raw.CopyrightNotice, copyrightYears);
        }

        public static string DefaultZoneName
        {
            get { return Raw.DefaultZoneName; }
        }

        public static string Exception(string message)
        {
            return Format(Raw.Exception, message);
        }

        public static string ExitCode(string exitCode)
        {
            return Format(Raw.ExitCode, exitCode);
        }

        public static string FileNotFound(string filename)
        {
            return Format(Raw.FileNotFound, filename);
        }

        public static string InvalidCharacters(string paramName, string invalidCharacters)
        {
            return Format(Raw.InvalidCharacters, paramName, invalidCharacters);
        }

        public static string InvalidCommandLineOptions_Header
        {
            get { return Raw.InvalidCommandLineOptions_Header; }
        }

        public static string InvalidParamValueException(string paramName, string paramValue)
        {
            return Format(Raw.InvalidParamValueException, paramName, paramValue);
        }

        public static string InvalidUsage_SqlExpressRootDir
        {
            get { return Raw.InvalidUsage_SqlExpressRootDir; }
        }

        public static string IsNotAvalidAccountName(string accountName)
        {
            return Format(Raw.IsNotAvalidAccountName, accountName);
        }

        public static string MustUsedWith(string parentParamName, string childParamName, string overrideMessage)
        {
            return Format(Raw.MustUsedWith, parentParamName, childParamName, overrideMessage);
        }

        public static string Override
        {
            get { return Raw.Override; }
        }

        public static string ProductHeaderName(string fullVersionNumber)
        {
            return Format(Raw.ProductHeaderName, fullVersionNumber);
        }

        public static string ProgramStartTime(string startTime)
        {
            return Format(Raw.ProgramStartTime, startTime);
        }

        public static string RequiredParamMissingException(string paramName)
        {
            return Format(Raw.RequiredParamMissingException, paramName);
        }

        public static string ShouldNotBeDefined(string paramName, string executionModeName)
        {
            return Format(Raw.ShouldNotBeDefined, paramName, executionModeName);
        }

        public static string UnknownCommandLineOptions_Header
        {
            get { return Raw.UnknownCommandLineOptions_Header; }
        }

        public static string Warning(string message)
        {
            return Format(Raw.Warning, message);
        }

        public static string Warning_SettingShadowingMoreThanOnce
        {
            get { return Raw.Warning_SettingShadowingMoreThanOnce; }
        }
       
        
        /// <summary>
        ///    A class that provides strongly-typed resources with culture support and possibility to format.
        /// </summary>
        [GeneratedCode("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
        [DebuggerNonUserCode]
        public class Raw
        {
            Raw() { }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string CanNotUseWith.
            /// </summary>
            public static string CanNotUseWith
            {
                get { return ResourceManager.GetString("CanNotUseWith", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string CanOnlyUseWhen.
            /// </summary>
            public static string CanOnlyUseWhen
            {
                get { return ResourceManager.GetString("CanOnlyUseWhen", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string CommandLineValues.
            /// </summary>
            public static string CommandLineValues
            {
                get { return ResourceManager.GetString("CommandLineValues", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Confirm.
            /// </summary>
            public static string Confirm
            {
                get { return ResourceManager.GetString("Confirm", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Confirm_Yes.
            /// </summary>
            public static string Confirm_Yes
            {
                get { return ResourceManager.GetString("Confirm_Yes", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string CopyrightNotice.
            /// </summary>
            public static string CopyrightNotice
            {
                get { return ResourceManager.GetString("CopyrightNotice", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string DefaultZoneName.
            /// </summary>
            public static string DefaultZoneName
            {
                get { return ResourceManager.GetString("DefaultZoneName", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Exception.
            /// </summary>
            public static string Exception
            {
                get { return ResourceManager.GetString("Exception", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string ExitCode.
            /// </summary>
            public static string ExitCode
            {
                get { return ResourceManager.GetString("ExitCode", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string FileNotFound.
            /// </summary>
            public static string FileNotFound
            {
                get { return ResourceManager.GetString("FileNotFound", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string InvalidCharacters.
            /// </summary>
            public static string InvalidCharacters
            {
                get { return ResourceManager.GetString("InvalidCharacters", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string InvalidCommandLineOptions_Header.
            /// </summary>
            public static string InvalidCommandLineOptions_Header
            {
                get { return ResourceManager.GetString("InvalidCommandLineOptions_Header", Culture); }
            }
            
            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string InvalidParamValueException.
            /// </summary>
            public static string InvalidParamValueException
            {
                get { return ResourceManager.GetString("InvalidParamValueException", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string InvalidUsage_SqlExpressRootDir.
            /// </summary>
            public static string InvalidUsage_SqlExpressRootDir
            {
                get { return ResourceManager.GetString("InvalidUsage_SqlExpressRootDir", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string IsNotAvalidAccountName.
            /// </summary>
            public static string IsNotAvalidAccountName
            {
                get { return ResourceManager.GetString("IsNotAvalidAccountName", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string MustUsedWith.
            /// </summary>
            public static string MustUsedWith
            {
                get { return ResourceManager.GetString("MustUsedWith", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Override.
            /// </summary>
            public static string Override
            {
                get { return ResourceManager.GetString("Override", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string ProductHeaderName.
            /// </summary>
            public static string ProductHeaderName
            {
                get { return ResourceManager.GetString("ProductHeaderName", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string ProgramStartTime.
            /// </summary>
            public static string ProgramStartTime
            {
                get { return ResourceManager.GetString("ProgramStartTime", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string RequiredParamMissingException.
            /// </summary>
            public static string RequiredParamMissingException
            {
                get { return ResourceManager.GetString("RequiredParamMissingException", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string ShouldNotBeDefined.
            /// </summary>
            public static string ShouldNotBeDefined
            {
                get { return ResourceManager.GetString("ShouldNotBeDefined", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string UnknownCommandLineOptions_Header.
            /// </summary>
            public static string UnknownCommandLineOptions_Header
            {
                get { return ResourceManager.GetString("UnknownCommandLineOptions_Header", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Warning.
            /// </summary>
            public static string Warning
            {
                get { return ResourceManager.GetString("Warning", Culture); }
            }

            /// <summary>
            ///    Looks up a localized resource of type System.String which is the format for string Warning_SettingShadowingMoreThanOnce.
            /// </summary>
            public static string Warning_SettingShadowingMoreThanOnce
            {
                get { return ResourceManager.GetString("Warning_SettingShadowingMoreThanOnce", Culture); }
            }

        }
    }
}
