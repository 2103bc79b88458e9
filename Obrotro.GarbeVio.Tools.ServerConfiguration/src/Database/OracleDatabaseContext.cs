using System.Data.Odbc;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// A datastore in an existing Oracle database, reached through its TNS service name with the
    /// Oracle ODBC driver. The database engine is not owned by Obrotro.
    /// </summary>
    public sealed class OracleDatabaseContext : DatabaseContext
    {
        private const string ClassName = "OracleDatabaseContext";

        public OracleDatabaseContext(IUnityContainer container)
            : base(container, Strings.DatabaseContext_OracleImaDriverName, false)
        {
        }

        /// <summary>
        /// The Oracle ODBC driver the DSN names.
        /// </summary>
        public string DriverName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string TnsServiceName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        public string UserId
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        internal override string CreateDsnContent()
        {
            using (var functionLogger = Logger.LogFunction<string>(ClassName))
            {
                var builder = new OracleDsnBuilder
                {
                    Driver = DriverName,
                    TnsServiceName = TnsServiceName,
                    UserID = UserId
                };
                return functionLogger.ReturnValue = builder.ToString();
            }
        }

        /// <summary>
        /// Opens an ODBC connection through the Oracle driver to the TNS service with the datastore
        /// credentials.
        /// </summary>
        internal override void TestConnection()
        {
            using (Logger.LogFunction(ClassName))
            {
                var builder = new OdbcConnectionStringBuilder { Driver = DriverName };
                builder["DBQ"] = TnsServiceName;
                TestOdbcConnection(builder);
            }
        }
    }
}
