using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// A datastore in a database on an existing SQL Server, through the given ODBC driver.
    /// </summary>
    public class SqlConnectionProviderViewModel : ConnectionProviderViewModel
    {
        /// <summary>
        /// Only the driver name is taken from driverInfo; the connection type and texts are those
        /// of SQL Server.
        /// </summary>
        public SqlConnectionProviderViewModel(IUnityContainer container, OdbcDriverInfo driverInfo)
            : this(ConnectionType.SqlServer, Strings.DataAccessProvider_SqlServerName, Strings.DataAccessProvider_SqlServerDescription,
                   new SqlDatabaseContext(container) { DriverName = driverInfo.DriverName })
        {
        }

        /// <summary>
        /// Protected so that a subclass can give another connection type and texts while still
        /// using a SqlDatabaseContext.
        /// </summary>
        protected SqlConnectionProviderViewModel(ConnectionType connectionType, string name, string description, SqlDatabaseContext dataModel)
            : base(connectionType, name, description, dataModel)
        {
            DataModel = dataModel;
        }

        public SqlDatabaseContext DataModel { get; private set; }
    }
}
