using System.Collections.Generic;
using Strings = Obrotro.GarbeVio.Tools.ServerConfiguration.Strings;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// Provides a property for each property in the Data Source Name. All keywords for the Data Source Name are avaialble from the DSN Builder, including any new, unknown ones. 
    /// </summary>
    sealed public class OracleDsnBuilder : DsnBuilder
    {
        #region Keywords
        /// <summary>
        /// Keyword strings are the exact keys written into the DSN text, so renaming a constant's
        /// value changes the emitted output and what the driver reads back.
        /// </summary>
        const string DriverKeyWord = "DRIVER";
        const string TnsServiceNameKeyWord = "DBQ";
        const string UserIdKeyWord = "UID";
        const string ServerKeyWord = "SERVER";
        const string TranslationOptionKeyWord = "TLO";
        const string FetchBufferSizeKeyWord = "FBS";
        const string ForceSqlWcharSupportKeyWord = "FWC";
        const string CloseCursorKeyWord = "CSR";
        const string SetMetadataIdDefaultKeyWord = "MDI";
        const string MicrosoftTransactionServerSupportKeyWord = "MTS";
        const string DisableSqlDescribeParamKeyWord = "DPM";
        const string NumericSettingsKeyWord = "NUM";
        const string BatchAutocommitModeKeyWord = "BAM";
        const string BindNumberAsFloatKeyWord = "BNF";
        const string BindTimestampAsDateKeyWord = "BTD";
        const string ResultSetsKeyWord = "RST";
        const string LobWritesKeyWord = "LOB";
        const string FailoverDelayKeyWord = "FDL";
        const string FailoverRetryCountKeyWord = "FRC";
        const string QueryTimeoutOptionKeyWord = "QTO";
        const string FailoverKeyWord = "FEN";
        const string SchemaFieldKeyWord = "XSM";
        const string ExecSyntaxKeyWord = "EXC";
        const string ApplicationsAttributesKeyWord = "APA";
        const string DatabaseAttributeKeyWord = "DBA";
        const string WorkstationKeyWord = "WSID";

        #endregion

        /// <summary>
        /// Only keywords in this set pass IsKeywordValid; a new keyword constant must also be added
        /// here or values stored under it are treated as invalid.
        /// </summary>
        readonly HashSet<string> _keywordSet = new HashSet<string>
        {
            DriverKeyWord,
            TnsServiceNameKeyWord,
            UserIdKeyWord,
            ServerKeyWord,
            TranslationOptionKeyWord,
            FetchBufferSizeKeyWord,
            ForceSqlWcharSupportKeyWord,
            CloseCursorKeyWord,
            SetMetadataIdDefaultKeyWord,
            MicrosoftTransactionServerSupportKeyWord,
            DisableSqlDescribeParamKeyWord,
            NumericSettingsKeyWord,
            BatchAutocommitModeKeyWord,
            BindNumberAsFloatKeyWord,
            BindTimestampAsDateKeyWord,
            ResultSetsKeyWord,
            LobWritesKeyWord,
            FailoverKeyWord,
            FailoverDelayKeyWord,
            FailoverRetryCountKeyWord,
            QueryTimeoutOptionKeyWord,
            SchemaFieldKeyWord,
            ExecSyntaxKeyWord,
            ApplicationsAttributesKeyWord,
            DatabaseAttributeKeyWord,
            WorkstationKeyWord
        };

        /// <summary>
        /// Constructor
        /// </summary>
        public OracleDsnBuilder()
        {
            // Defaults as per ODBC Admin Tool
            TranslationOption = "O";
            // These values are assigned in the constructor so every keyword has an entry in
            // CurrentValues; the enum getters cast CurrentValues directly and depend on an entry
            // being present.
            FetchBufferSize = 60000;
            ForceSqlWcharSupport = false;
            CloseCursor = false;
            SetMetadataIdDefault = false;
            // MTS, results sets, LOB writes, failover, query timeout and applications attributes
            // start enabled; every other flag starts disabled.
            MicrosoftTransactionServerSupport = true;
            DisableSqlDescribeParam = false;
            NumericSettings = NumericOption.UseOracleNlsSettings;
            BatchAutocommitMode = BatchAutocommitOption.IfAllSuccessful;
            BindNumberAsFloat = false;
            BindTimestampAsDate = false;
            ResultSets = true;
            LobWrites = true;
            // Both failover values are 10, so with these defaults a failing node is retried 10
            // times, 10 seconds apart, about 100 seconds in all.
            FailoverDelay = 10;
            FailoverRetryCount = 10;
            QueryTimeoutOption = true;
            Failover = true;
            SchemaField = SchemaOption.Default;
            ExecSyntax = false;
            ApplicationsAttributes = true;
            DatabaseAttribute = DatabaseAttributeOption.Write;
        }

        #region Enums

        /// <summary>
        /// Specifies the autocommit processing mode to be used in processing batch SQL statements. 
        /// </summary>
        public enum BatchAutocommitOption
        {
            /// <summary>
            /// Does not commit any SQL statement in the batch unless all SQL statements are successfully executed.
            /// The driver performs a rollback for all SQL statements following the batch.
            /// </summary>
            IfAllSuccessful, 
            
            /// <summary>
            /// Stops executing and returns an error message all SQL statements following the batch failure are ignored.
            /// </summary>
            UpToFirstFailure, 
            
            /// <summary>
            /// Each SQL statement is executed in autocommit mode, whether it succeeds or not.
            /// </summary>
            AllSuccessful
        };

        /// <summary>
        /// Determines whether the data source is updatable during this data session. 
        /// Selecting Read-Only disables commits and keeps the data unchanged.
        /// </summary>
        public enum DatabaseAttributeOption
        {
            /// <remarks/>
            ReadOnly, 

            /// <remarks/>
            Write
        };

        /// <summary>
        /// Specifies which settings source to use in the <see cref="OracleDsnBuilder"/> editing functionality for the current session. 
        /// </summary>
        public enum NumericOption
        {
            /// <summary>
            /// Use the NLS settings from the Oracle client.
            /// </summary>
            UseOracleNlsSettings, 

            /// <summary>
            /// Use the Microsoft regional settings from the Windows operating system control panel.
            /// </summary>
            UseMicrosoftRegionalSettings, 
            
            /// <summary>
            /// Use United States (U.S.) settings for the current session. This includes U.S. dollars, English, and U.S. date format.
            /// </summary>
            UseUnitedStatesSettings
        };

        /// <summary>
        /// Selects the schema field information for the Oracle Data Provider for .NET (ODP.NET ) results. 
        /// </summary>
        public enum SchemaOption
        {
            /// <remarks/>
            Default, 

            /// <remarks/>
            Database, 

            /// <remarks/>
            Owner
        };

        #endregion

        #region Properties

        #region Standard

        /// <summary>
        /// The name of the Obrotro provided Oracle driver to use. 
        /// </summary>
        public string Driver
        {
            get { return GetString(DriverKeyWord); }
            set { CurrentValues[DriverKeyWord] = value; }
        }

        /// <summary>
        /// The TNS service name to use.
        /// </summary>
        public string TnsServiceName
        {
            get { return GetString(TnsServiceNameKeyWord); }
            set { CurrentValues[TnsServiceNameKeyWord] = value; }
        }

        /// <summary>
        /// The User ID for the database account.
        /// </summary>
        public string UserID
        {
            get { return GetString(UserIdKeyWord); }
            set { CurrentValues[UserIdKeyWord] = value; }
        }

        /// <summary>
        /// The server's physical host name.
        /// </summary>
        public string Server
        {
            get { return GetString(ServerKeyWord); }
            set { CurrentValues[ServerKeyWord] = value; }
        }

        /// <summary>
        /// Translates non-Oracle escape sequences of the type {escape_type … }.
        /// {oj} for outer joins
        /// {fn} for scalar functions
        /// {d} for date literals
        /// {t} for time literals
        /// {ts} for timestamp literals
        /// {guid} for globally unique identifiers (GUIDs).
        /// </summary>
        public string TranslationOption
        {
            get { return GetString(TranslationOptionKeyWord); }
            set { CurrentValues[TranslationOptionKeyWord] = value; }
        }

        /// <summary>
        /// Sets the desired number of rows to fetch for each database roundtrip. Ideal size is value for maximum row width (sum of all fetched columns data). This value should be multiple of Rowset Size property value.
        /// </summary>
        public int FetchBufferSize
        {
            get { return GetInt(FetchBufferSizeKeyWord); }
            set { CurrentValues[FetchBufferSizeKeyWord] = value; }
        }

        /// <summary>
        /// Selected to specify the driver support for wide characters (Unicode). 
        /// </summary>
        public bool ForceSqlWcharSupport
        {
            get { return GetBool(ForceSqlWcharSupportKeyWord); }
            set { CurrentValues[ForceSqlWcharSupportKeyWord] = value; }
        }

        /// <summary>
        /// Selected to close an open cursor after each statement.
        /// </summary>
        public bool CloseCursor
        {
            get { return GetBool(CloseCursorKeyWord); }
            set { CurrentValues[CloseCursorKeyWord] = value; }
        }

        /// <summary>
        /// Selected to control the type of values returned by SQLDescribeCol and SQLColAttribute for string columns. 
        /// The driver returns the name of the column in upper case for unquoted identifiers because Oracle always returns column name metadata in the case in which it is stored in the data dictionary. 
        /// When set to true, the driver returns column name metadata in the case in which it is stored in the data dictionary. 
        /// Mixed case and lower case column names must be double-quoted identifiers; they cannot be bracketed identifiers.
        /// </summary>
        public bool SetMetadataIdDefault
        {
            get { return GetBool(SetMetadataIdDefaultKeyWord); }
            set { CurrentValues[SetMetadataIdDefaultKeyWord] = value; }
        }

        /// <summary>
        /// Selected to enable the Microsoft Transaction Server and COM+ connection pooling.
        /// </summary>
        public bool MicrosoftTransactionServerSupport
        {
            get { return GetBool(MicrosoftTransactionServerSupportKeyWord); }
            set { CurrentValues[MicrosoftTransactionServerSupportKeyWord] = value; }
        }

        /// <summary>
        /// Selected to disable SQLDescribeParam on parameter markers.
        /// </summary>
        public bool DisableSqlDescribeParam
        {
            get { return GetBool(DisableSqlDescribeParamKeyWord); }
            set { CurrentValues[DisableSqlDescribeParamKeyWord] = value; }
        }

        /// <summary>
        /// Specifies which settings source to use in the Access ODBC editing functionality for the current session.
        /// </summary>
        public NumericOption NumericSettings
        {
            // Unlike the string, int and bool getters, this casts the stored object directly, so
            // the value stored under this key must be a NumericOption.
            get { return (NumericOption) CurrentValues[NumericSettingsKeyWord]; }
            set { CurrentValues[NumericSettingsKeyWord] = value; }
        }

        /// <summary>
        /// Specifies the autocommit processing mode to be used in processing batch SQL statements. 
        /// </summary>
        public BatchAutocommitOption BatchAutocommitMode
        {
            // A direct cast of the stored value; the constructor default keeps this getter working
            // on a fresh builder.
            get { return (BatchAutocommitOption) CurrentValues[BatchAutocommitModeKeyWord]; }
            set { CurrentValues[BatchAutocommitModeKeyWord] = value; }
        }

        /// <summary>
        /// Selected to turn off the binding of numeric output arguments in PL/SQL procedures as INTEGER; Oracle numeric output parameters are bound as FLOAT instead.
        /// </summary>
        public bool BindNumberAsFloat
        {
            get { return GetBool(BindNumberAsFloatKeyWord); }
            set { CurrentValues[BindNumberAsFloatKeyWord] = value; }
        }

        /// <summary>
        /// Select to bind timestamp columns as SQL_TYPE_TIMESTAMP.
        /// </summary>
        public bool BindTimestampAsDate
        {
            get { return GetBool(BindTimestampAsDateKeyWord); }
            set { CurrentValues[BindTimestampAsDateKeyWord] = value; }
        }

        /// <summary>
        /// Select to allow the use of Oracle REF CURSOR output parameters to return result sets from Oracle PL/SQL procedure calls. 
        /// Selected by default.
        /// </summary>
        public bool ResultSets
        {
            get { return GetBool(ResultSetsKeyWord); }
            set { CurrentValues[ResultSetsKeyWord] = value; }
        }

        /// <summary>
        /// Select to allow the use of SQL_LONGVARCHAR or SQL_LONGVARBINARY input arguments to bind to Oracle LOB input arguments in PL/SQL procedure calls.
        /// Selected by default.
        /// </summary>
        public bool LobWrites
        {
            get { return GetBool(LobWritesKeyWord); }
            set { CurrentValues[LobWritesKeyWord] = value; }
        }

        /// <summary>
        /// The failover reconnect delay in seconds to wait between failover attempts. 
        /// The default value is 10 seconds.
        /// </summary>
        public int FailoverDelay
        {
            get { return GetInt(FailoverDelayKeyWord); }
            set { CurrentValues[FailoverDelayKeyWord] = value; }
        }

        /// <summary>
        /// The number of times to attempt to reconnect to the data source in attempts. 
        /// The default value is ten.
        /// </summary>
        public int FailoverRetryCount
        {
            get { return GetInt(FailoverRetryCountKeyWord); }
            set { CurrentValues[FailoverRetryCountKeyWord] = value; }
        }

        /// <summary>
        /// Select to return query timeout failure codes when querying a node that is failing over.
        /// </summary>
        public bool QueryTimeoutOption
        {
            get { return GetBool(QueryTimeoutOptionKeyWord); }
            set { CurrentValues[QueryTimeoutOptionKeyWord] = value; }
        }

        /// <summary>
        /// Selected to enable the Oracle RAC failover functionality during connection start-up and for existing data connections.
        /// </summary>
        public bool Failover
        {
            get { return GetBool(FailoverKeyWord); }
            set { CurrentValues[FailoverKeyWord] = value; }
        }

        /// <summary>
        /// Selects the schema field information for the Oracle Data Provider for .NET (ODP.NET ) results. 
        /// Owner adds catalog/database support.
        /// </summary>
        public SchemaOption SchemaField
        {
            // A direct cast of the stored value; SchemaOption has no case in ConvertToString here,
            // so its text comes from the base conversion.
            get { return (SchemaOption) CurrentValues[SchemaFieldKeyWord]; }
            set { CurrentValues[SchemaFieldKeyWord] = value; }
        }

        /// <summary>
        /// Selected to forcefully use EXEC syntax for PL/SQL procedure calls.
        /// </summary>
        public bool ExecSyntax
        {
            get { return GetBool(ExecSyntaxKeyWord); }
            set { CurrentValues[ExecSyntaxKeyWord] = value; }
        }

        /// <summary>
        /// Turn on or off the driver setting of xa attributes in application contexts memory in OCI. 
        /// This field corresponds to the applications attribute registry entry.
        /// </summary>
        public bool ApplicationsAttributes
        {
            get { return GetBool(ApplicationsAttributesKeyWord); }
            set { CurrentValues[ApplicationsAttributesKeyWord] = value; }
        }

        /// <summary>
        /// Sets the allowable type of database access to Read-Only or Write (update).
        /// </summary>
        public DatabaseAttributeOption DatabaseAttribute
        {
            // A direct cast of the stored value; the default set in the constructor is Write,
            // which is emitted as "W".
            get { return (DatabaseAttributeOption) CurrentValues[DatabaseAttributeKeyWord]; }
            set { CurrentValues[DatabaseAttributeKeyWord] = value; }
        }

        /// <summary>
        /// The name of the workstation connecting to the Oracle database.
        /// </summary>
        public string WorkstationID
        {
            get { return GetString(WorkstationKeyWord); }
            set { CurrentValues[WorkstationKeyWord] = value; }
        }
        #endregion

        #endregion

        #region Overrides
        /// <summary>
        /// Checks if the keyword is valid for the Data Source Name
        /// </summary>
        /// <param name="keyword">The keyword specified for a value</param>
        /// <returns>Whether the keyword is valid</returns>
        protected override bool IsKeywordValid(string keyword)
        {
            return _keywordSet.Contains(keyword);
        }

        /// <summary>
        /// Checks if the minimally required DSN settings have been supplied - i.e. it makes sure that the Driver, UserId and TnsServiceName are provided.
        /// </summary>
        /// <exception cref="InvalidDataSourceNameException">Thrown when a required Data Source Name parameter has not been supplied or defined.</exception>
        protected override void HasRequiredDsnSettings()
        {
            // Each required keyword is checked in turn before the base checks run, so any
            // exception names the first missing setting in this order.
            RequiredSetting(DriverKeyWord, "Driver");
            RequiredSetting(UserIdKeyWord, "UserID");
            RequiredSetting(TnsServiceNameKeyWord, "TnsServiceName");

            base.HasRequiredDsnSettings();
        }

        /// <summary>
        /// Converts a value or non-string data type into a string appropriate for the DSN content.
        /// </summary>
        /// <param name="keyword">The name of the keyword to convert the data for</param>
        /// <param name="value">The value or data to convert</param>
        /// <returns>A converted DSN string</returns>
        protected override string ConvertToString(string keyword, object value)
        {
            // Oracle expects T/F for flags, so every bool keyword, for example FEN=true, is
            // written as "T" rather than the framework's "True".
            if (value is bool) return ((bool) value) ? "T" : "F"; // Convert a bool to a Oracle interpretation of a bool
            // NumericOption values are emitted as short codes, so reordering or renaming the enum
            // members does not change the DSN text.
            if (value is NumericOption)
            {
                NumericOption option = (NumericOption)value;

                switch (option)
                {
                    case NumericOption.UseMicrosoftRegionalSettings:
                        return "MS";

                    case NumericOption.UseOracleNlsSettings:
                        return "NLS";

                    case NumericOption.UseUnitedStatesSettings:
                        return "US";
                }
            }
            
            // ReadOnly maps to "R" and Write to "W"; the enum's ordinal values never reach the
            // DSN.
            if (value is DatabaseAttributeOption)
            {
                DatabaseAttributeOption option = (DatabaseAttributeOption)value;

                switch (option)
                {
                    case DatabaseAttributeOption.Write:
                        return "W";

                    case DatabaseAttributeOption.ReadOnly:
                        return "R";
                }
            }
            
            // Strings, ints, SchemaOption and BatchAutocommitOption fall through to the base
            // conversion, as would any NumericOption or DatabaseAttributeOption value outside the
            // named cases.
            return base.ConvertToString(keyword, value);
        }

        #endregion
    }
}
