using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// A datastore in an existing Oracle database, through the given Oracle ODBC driver.
    /// </summary>
    public sealed class OracleConnectionProviderViewModel : ConnectionProviderViewModel
    {
        /// <summary>
        /// Only the driver name is taken from driverInfo; the context itself is built from the
        /// container.
        /// </summary>
        public OracleConnectionProviderViewModel(IUnityContainer container, OdbcDriverInfo driverInfo)
            : this(new OracleDatabaseContext(container) { DriverName = driverInfo.DriverName })
        {
        }

        private OracleConnectionProviderViewModel(OracleDatabaseContext dataModel)
            : base(ConnectionType.Oracle, Strings.DataAccessProvider_OracleName, Strings.DataAccessProvider_OracleDescription, dataModel)
        {
            // The base receives the context as well; it is kept here under its Oracle type.
            DataModel = dataModel;
        }

        public OracleDatabaseContext DataModel { get; private set; }
    }
}
