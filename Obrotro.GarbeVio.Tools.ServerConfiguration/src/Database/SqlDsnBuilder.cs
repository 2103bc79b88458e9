using System.Collections.Generic;
using Strings = Obrotro.GarbeVio.Tools.ServerConfiguration.Strings;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// Provides a property for each property in the Data Source Name. All keywords for the Data Source Name are available from the DSN Builder, including any new, unknown ones. 
    /// </summary>
    sealed public class SqlDsnBuilder : DsnBuilder
    {
        #region Valid Keywords

        /// <summary>
        /// Keyword strings are written verbatim into the DSN, so changing a value changes the
        /// emitted text.
        /// </summary>
        const string DriverKeyWord = "DRIVER";
        const string ServerKeyWord = "SERVER";
        const string UserIdKeyWord = "UID";
        const string DatabaseKeyWord = "DATABASE";

        const string WorkstationKeyWord = "WSID";
        const string AppKeyWord = "APP";
        /// <summary>
        /// Unlike the other keys, this one is mixed case; it is written exactly as given here.
        /// </summary>
        const string TcKeyWord = "Trusted_Connection";

        /// <summary>
        /// A keyword constant not listed here fails IsKeywordValid even though a property sets it.
        /// </summary>
        readonly HashSet<string> _keywordSet = new HashSet<string>
            {
                DriverKeyWord,
                ServerKeyWord,
                UserIdKeyWord,
                DatabaseKeyWord,
                WorkstationKeyWord,
                AppKeyWord,
                TcKeyWord
            };

        #endregion

        #region Properties

        /// <summary>
        /// The name of the Obrotro-provided SQL driver to use. 
        /// </summary>
        /// <value></value>
        /// <returns>The driver to use.</returns>
        public string Driver
        {
            get { return GetString(DriverKeyWord); }
            set { CurrentValues[DriverKeyWord] = value; }
        }

        /// <summary>
        /// The name or network address of the instance of SQL Server to connect to. If null or empty, the machine's name is provided.
        /// Optionally, the port number can be appended to the machine using a colon, like so: 'PortNumberMachine:1433'
        /// </summary>
        public string Server
        {
            get { return GetString(ServerKeyWord); }
            set { CurrentValues[ServerKeyWord] = value; }
        }

        /// <summary>
        /// The SQL Server login account.
        /// </summary>
        public string UserId
        {
            get { return GetString(UserIdKeyWord); }
            set { CurrentValues[UserIdKeyWord] = value; }
        }

        /// <summary>
        /// The name of the database.
        /// </summary>
        public string Database
        {
            get { return GetString(DatabaseKeyWord); }
            set { CurrentValues[DatabaseKeyWord] = value; }
        }

        /// <summary>
        /// A string that identifies the workstation when connecting to a SQL Server.
        /// </summary>
        public string WorkstationID
        {
            get { return GetString(WorkstationKeyWord); }
            set { CurrentValues[WorkstationKeyWord] = value; }
        }

        /// <summary>
        /// The application name. 
        /// If not applied, a default .NET SqlClient Data Provider string returned with 
        /// the "application name" property of the Connection object - indicating that 
        /// the SQL Server 6.5 KnowledgeBase article describing the .NET SqlClient Data 
        /// Provider as the client issuing a query in "SQL Trace" should be referenced.
        /// </summary>
        public string ApplicationName
        {
            get { return GetString(AppKeyWord); }
            set { CurrentValues[AppKeyWord] = value; }
        }

        /// <summary>
        /// Determines whether authentication can be done via a trusted connection (i.e. the current user is logged into SQL based on windows authentication) or requires a UID and PWD.
        /// </summary>
        public bool TrustedConnection
        {
            // Stored as a bool and written as "Yes" or "No" by ConvertToString.
            get { return GetBool(TcKeyWord); }
            set { CurrentValues[TcKeyWord] = value; }
        }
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
        /// Converts a value or non-string data type into a string appropriate for the DSN content.
        /// </summary>
        /// <param name="keyword">The name of the keyword to convert the data for</param>
        /// <param name="value">The value or data to convert</param>
        /// <returns>A converted DSN string</returns>
        protected override string ConvertToString(string keyword, object value)
        {
            // SQL Server DSNs use Yes/No for flags, so Trusted_Connection=true is written as
            // "Yes"; every other type goes to the base conversion.
            if (value is bool) return ((bool) value) ? "Yes" : "No"; // Convert a bool to a Sql interpretation of a bool
            
            return base.ConvertToString(keyword, value);
        }

        #endregion
    }
}
