namespace Obrotro.GarbeVio.Tools.ServerConfiguration {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;
    
    
    /// <summary>
    ///    A strongly-typed resource class, used for looking up localized strings, etc.
    /// </summary>
    [GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
    [DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager _resourceManager;

        private static global::System.Globalization.CultureInfo _culture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resourceManager, null)) {
                    global::System.Resources.ResourceManager temp =
                        new global::System.Resources.ResourceManager("Obrotro.XenApp.Tools.ServerConfiguration.Strings", typeof(Strings).Assembly);
                    _resourceManager = temp;
                }
                return _resourceManager;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return _culture;
            }
            set {
                _culture = value;
            }
        }

        /// <summary>
        ///   Formats a value for the message.
        /// </summary>
        public static string Format(string format, params object[] args) {
            return string.Format(Culture, format, args);
        }

        public static string SqlServer_ApplicationNameDeleteMe {
            get {
                return Strings.Raw.SqlServer_ApplicationNameDeleteMe;
            }
        }
        
        public static string DataAccessProvider_NewSqlExpressName {
            get {
                return Strings.Raw.DataAccessProvider_NewSqlExpressName;
            }
        }
        
        public static string DataAccessProvider_NewSqlExpressDescription {
            get {
                return Strings.Raw.DataAccessProvider_NewSqlExpressDescription;
            }
        }
        
        public static string DataAccessProvider_ExistingSqlExpressName {
            get {
                return Strings.Raw.DataAccessProvider_ExistingSqlExpressName;
            }
        }
        
        public static string DataAccessProvider_ExistingSqlExpressDescription {
            get {
                return Strings.Raw.DataAccessProvider_ExistingSqlExpressDescription;
            }
        }
        
        public static string DataAccessProvider_SqlServerName {
            get {
                return Strings.Raw.DataAccessProvider_SqlServerName;
            }
        }
        
        public static string DataAccessProvider_SqlServerDescription {
            get {
                return Strings.Raw.DataAccessProvider_SqlServerDescription;
            }
        }
        
        public static string DataAccessProvider_OracleName {
            get {
                return Strings.Raw.DataAccessProvider_OracleName;
            }
        }
        
        public static string DataAccessProvider_OracleDescription {
            get {
                return Strings.Raw.DataAccessProvider_OracleDescription;
            }
        }
        
        public static string SqlServer_Server {
            get {
                return Strings.Raw.SqlServer_Server;
            }
        }
        
        public static string SqlExpressCredentials_Description {
            get {
                return Strings.Raw.SqlExpressCredentials_Description;
            }
        }
        
        public static string SqlServerCredentialsThroughSQL_Title {
            get {
                return Strings.Raw.SqlServerCredentialsThroughSQL_Title;
            }
        }
        
        public static string SqlServerCredentialsThroughWindows_Title {
            get {
                return Strings.Raw.SqlServerCredentialsThroughWindows_Title;
            }
        }
        
        public static string SqlServerCredentials_Description {
            get {
                return Strings.Raw.SqlServerCredentials_Description;
            }
        }
        
        public static string OracleServerCredentials_Description {
            get {
                return Strings.Raw.OracleServerCredentials_Description;
            }
        }
        
        public static string OracleServerCredentials_Title {
            get {
                return Strings.Raw.OracleServerCredentials_Title;
            }
        }
        
        public static string TestConnection_NotTested {
            get {
                return Strings.Raw.TestConnection_NotTested;
            }
        }
        
        public static string TestConnection_Failed {
            get {
                return Strings.Raw.TestConnection_Failed;
            }
        }
        
        public static string TestConnection_Passed {
            get {
                return Strings.Raw.TestConnection_Passed;
            }
        }
        
        public static string CredUI_ShouldNotIncludeDomain {
            get {
                return Strings.Raw.CredUI_ShouldNotIncludeDomain;
            }
        }
        
        public static string CopyrightNotice(string copyrightYears) {
            return Format(Strings.Raw.CopyrightNotice, copyrightYears);
        }
        
        public static string ProductHeaderName(string fullVersionNumber) {
            return Format(Strings.Raw.ProductHeaderName, fullVersionNumber);
        }
        
        public static string ProgramStartTime(string startTime) {
            return Format(Strings.Raw.ProgramStartTime, startTime);
        }
        
        public static string SqlConnection_LocalDatabaseServerName {
            get {
                return Strings.Raw.SqlConnection_LocalDatabaseServerName;
            }
        }
        
        public static string CheckBox_LeaveCurrentFarm {
            get {
                return Strings.Raw.CheckBox_LeaveCurrentFarm;
            }
        }

        [GeneratedCodeAttribute("Obrotro.DevTools.ResXFileCodeGenerator.ResXFileCodeGeneratorEx", "1.0.3372.12367")]
        [DebuggerNonUserCodeAttribute()]
        public class Raw
        {
            private Raw()
            {
            }
        
            public static string SqlServer_ApplicationNameDeleteMe {
                get {
                    return Strings.ResourceManager.GetString("SqlServer_ApplicationNameDeleteMe", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_NewSqlExpressName {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_NewSqlExpressName", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_NewSqlExpressDescription {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_NewSqlExpressDescription", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_ExistingSqlExpressName {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_ExistingSqlExpressName", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_ExistingSqlExpressDescription {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_ExistingSqlExpressDescription", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_SqlServerName {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_SqlServerName", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_SqlServerDescription {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_SqlServerDescription", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_OracleName {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_OracleName", Strings.Culture);
                }
            }
        
            public static string DataAccessProvider_OracleDescription {
                get {
                    return Strings.ResourceManager.GetString("DataAccessProvider_OracleDescription", Strings.Culture);
                }
            }
        
            public static string SqlServer_Server {
                get {
                    return Strings.ResourceManager.GetString("SqlServer_Server", Strings.Culture);
                }
            }
        
            public static string SqlExpressCredentials_Description {
                get {
                    return Strings.ResourceManager.GetString("SqlExpressCredentials_Description", Strings.Culture);
                }
            }
        
            public static string SqlServerCredentialsThroughSQL_Title {
                get {
                    return Strings.ResourceManager.GetString("SqlServerCredentialsThroughSQL_Title", Strings.Culture);
                }
            }
        
            public static string SqlServerCredentialsThroughWindows_Title {
                get {
                    return Strings.ResourceManager.GetString("SqlServerCredentialsThroughWindows_Title", Strings.Culture);
                }
            }
        
            public static string SqlServerCredentials_Description {
                get {
                    return Strings.ResourceManager.GetString("SqlServerCredentials_Description", Strings.Culture);
                }
            }
        
            public static string OracleServerCredentials_Description {
                get {
                    return Strings.ResourceManager.GetString("OracleServerCredentials_Description", Strings.Culture);
                }
            }
        
            public static string OracleServerCredentials_Title {
                get {
                    return Strings.ResourceManager.GetString("OracleServerCredentials_Title", Strings.Culture);
                }
            }
        
            public static string TestConnection_NotTested {
                get {
                    return Strings.ResourceManager.GetString("TestConnection_NotTested", Strings.Culture);
                }
            }
        
            public static string TestConnection_Failed {
                get {
                    return Strings.ResourceManager.GetString("TestConnection_Failed", Strings.Culture);
                }
            }
        
            public static string TestConnection_Passed {
                get {
                    return Strings.ResourceManager.GetString("TestConnection_Passed", Strings.Culture);
                }
            }
        
            public static string CredUI_ShouldNotIncludeDomain {
                get {
                    return Strings.ResourceManager.GetString("CredUI_ShouldNotIncludeDomain", Strings.Culture);
                }
            }
        
            public static string CopyrightNotice {
                get {
                    return Strings.ResourceManager.GetString("CopyrightNotice", Strings.Culture);
                }
            }
        
            public static string ProductHeaderName {
                get {
                    return Strings.ResourceManager.GetString("ProductHeaderName", Strings.Culture);
                }
            }
        
            public static string ProgramStartTime {
                get {
                    return Strings.ResourceManager.GetString("ProgramStartTime", Strings.Culture);
                }
            }
        
            public static string SqlConnection_LocalDatabaseServerName {
                get {
                    return Strings.ResourceManager.GetString("SqlConnection_LocalDatabaseServerName", Strings.Culture);
                }
            }
        
            public static string CheckBox_LeaveCurrentFarm {
                get {
                    return Strings.ResourceManager.GetString("CheckBox_LeaveCurrentFarm", Strings.Culture);
                }
            }
        }
    }
}
