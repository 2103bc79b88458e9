using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// A datastore described by a DSN file the user supplies: its text is used as it is, and the
    /// IMA driver follows the DSN's ODBC driver. The database engine is not owned by Obrotro.
    /// </summary>
    public sealed class CustomDsnDatabaseContext : DatabaseContext
    {
        private const string ClassName = "CustomDsnDatabaseContext";
        private const string DriverKeyWord = "DRIVER";

        private readonly string _dsnFile;

        public CustomDsnDatabaseContext(IUnityContainer container, string dsnFile)
            : base(container, GetImaDriverName(dsnFile), false)
        {
            _dsnFile = dsnFile;
        }

        internal override string CreateDsnContent()
        {
            return File.ReadAllText(_dsnFile);
        }

        /// <summary>
        /// Opens an ODBC connection through the DSN file with the datastore credentials.
        /// </summary>
        internal override void TestConnection()
        {
            using (Logger.LogFunction(ClassName))
            {
                var builder = new OdbcConnectionStringBuilder();
                builder["FILEDSN"] = _dsnFile;
                TestOdbcConnection(builder);
            }
        }

        /// <summary>
        /// The Oracle ODBC drivers give the Oracle IMA driver; any other the SQL Server one.
        /// </summary>
        private static string GetImaDriverName(string dsnFile)
        {
            string driver = File.ReadAllLines(dsnFile)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim().Equals(DriverKeyWord, StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim())
                .FirstOrDefault() ?? string.Empty;

            bool isOracle = driver.StartsWith(Strings.OdbcDriverName_Oracle, StringComparison.CurrentCultureIgnoreCase)
                            || driver.StartsWith(Strings.OdbcDriverName_SpanishOracle, StringComparison.CurrentCultureIgnoreCase);
            return isOracle ? Strings.DatabaseContext_OracleImaDriverName : Strings.DatabaseContext_SqlImaDriverName;
        }
    }
}
