using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// The SQL Server Express datastore: for a new farm installed on this server (the local server),
    /// for an existing farm the one on the server whose name is entered.
    /// </summary>
    public sealed class SqlExpressConnectionProviderViewModel : SqlConnectionProviderViewModel
    {
        public SqlExpressConnectionProviderViewModel(IUnityContainer container, OdbcDriverInfo driverInfo, bool isExistingFarm)
            : base(ConnectionType.SqlExpress,
                   isExistingFarm ? Strings.DataAccessProvider_ExistingSqlExpressName : Strings.DataAccessProvider_NewSqlExpressName,
                   isExistingFarm ? Strings.DataAccessProvider_ExistingSqlExpressDescription : Strings.DataAccessProvider_NewSqlExpressDescription,
                   new SqlExpressDatabaseContext(container)
                   {
                       DriverName = driverInfo.DriverName,
                       DatabaseServerName = isExistingFarm ? null : Strings.SqlConnection_LocalDatabaseServerName
                   })
        {
        }
    }
}
