/*
 * Manages a local SQL Server Express instance for the product. It detects and silently installs
 * the instance, opens firewall exceptions for its service and browser, and creates the product
 * database in the IMA directory. It also detaches, backs up, restores and reattaches that
 * database's files. The internal overrides are the entry points, and the private helpers talk to
 * the server through short-lived SqlConnections that ExecuteNonQueryCommand opens and closes
 * around each command. Three FileBackupUtil instances (DSN file, data file, log file) are the
 * shared state: backup detaches before copying, and restore drops the live catalog before copying
 * back and attaches afterwards. Waits poll every five seconds against a start time and throw
 * ServerConfigurationException with ServiceTimedOut when the budget runs out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Obrotro.GarbeVio.Tools.NetFirewall;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Utils;
using Unity;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    public sealed class SqlExpressDatabaseContext : SqlDatabaseContext
    {
        /// <summary>
        /// Passed to every Logger.LogFunction call as the class label; the constructor also uses it
        /// as its own function name.
        /// </summary>
        private const string ClassName = "SqlExpressDatabaseContext";
        /// <summary>
        /// Public and writable; the constructor copies its current value into InstanceName, so a
        /// change only affects contexts built afterwards.
        /// </summary>
        public static string DefaultInstanceName = Strings.SqlExpress_InstanceName;

        /// <summary>
        /// Must be assigned before the backup helpers are built, because the file-path properties
        /// and GetImaDsnFullFileName are read through it.
        /// </summary>
        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Native helper used to turn a SID string into an account name during setup and to log on
        /// as the configured credential while waiting for the catalog.
        /// </summary>
        private readonly UnsafeNativeWindowsMethods _windows;

        /// <summary>
        /// The three helpers are always handled together, in the order DSN, data, log, by the
        /// existence check, backup, restore and delete.
        /// </summary>
        private readonly FileBackupUtil _backupDsn;
        private readonly FileBackupUtil _backupDatabase;
        private readonly FileBackupUtil _backupDatabaseLog;

        /// <summary>
        /// Sets instance and database names, then builds the backup helpers. The paths handed to
        /// them are fixed at this point, while DatabaseFullFilename and DatabaseFullLogFilename
        /// recompute on every read.
        /// </summary>
        public SqlExpressDatabaseContext(IUnityContainer container) : base(container, true)
        {
            using (Logger.LogFunction(ClassName, ClassName))
            {
                _configurationProvider = Container.Resolve<IConfigurationProvider>();
                _windows = container.Resolve<UnsafeNativeWindowsMethods>();

                InstanceName = DefaultInstanceName;
                DatabaseName = Strings.SqlExpress_DatabaseName;

                _backupDsn = new FileBackupUtil(_configurationProvider.GetImaDsnFullFileName());
                _backupDatabase = new FileBackupUtil(DatabaseFullFilename);
                _backupDatabaseLog = new FileBackupUtil(DatabaseFullLogFilename);
            }
        }

        internal override bool IsDatabaseManagementSystemInstalled
        {
            // Re-queried from the service on every read; nothing is cached.
            get { return IsObrotroSqlExpressInstalled(); }
        }

        private string DatabaseFullFilename
        {
            // The same path is used in the create command, in sp_attach_db and by the data-file
            // backup helper, so all three agree on where the file lives.
            get { return Path.Combine(_configurationProvider.IMADirectory, Strings.SqlExpress_DatabaseFilename); }
        }

        private string DatabaseFullLogFilename
        {
            get { return Path.Combine(_configurationProvider.IMADirectory, Strings.SqlExpress_DatabaseLogFilename); }
        }

        internal override void InstallDatabaseManagementSystem()
        {
            using (Logger.LogFunction(ClassName, "InstallDatabaseManagementSystem"))
            {
                // When already installed, only an error is logged and the method returns normally;
                // no firewall change or wait takes place.
                if (IsObrotroSqlExpressInstalled())
                {
                    Logger.LogError(
                        "Internal Error: Sql Express is already installed.");
                }
                else
                {
                    // Order matters: the firewall step reads the command lines of the services
                    // setup registered, and the wait then blocks until master answers a query.
                    InstallSqlExpress();
                    OpenFirewallForSqlServer();

                    WaitForDatabaseToStart(OperationalTimeout);
                }
            }
        }

        internal override bool DoesObrotroDatabaseCatalogFilesExist()
        {
            using (var function = Logger.LogFunction<bool>(ClassName, "DoesObrotroDatabaseCatalogFilesExist"))
            {
                // One existing file is enough to make the result true; all three need not be
                // present.
                function.ReturnValue = _backupDsn.DoesExist
                                       || _backupDatabase.DoesExist
                                       || _backupDatabaseLog.DoesExist;
                return function.ReturnValue;
            }
        }

        internal override void CreateObrotroDatabaseCatalogFiles()
        {
            using (Logger.LogFunction(ClassName, "CreateObrotroDatabaseCatalogFiles"))
            {
                // The service start has a fixed five-minute limit independent of
                // OperationalTimeout. After creation, the wait does not return until a table can
                // be created and dropped in the new database under the configured credential.
                EnsureSqlServiceIsRunning(TimeSpan.FromMinutes(5));
                CreateSqlDatabase();

                WaitForCatalogFilesToComeOnline(OperationalTimeout);
            }
        }

        internal override void BackupObrotroDatabaseCatalogFiles()
        {
            using (Logger.LogFunction(ClassName, "BackupObrotroDatabaseCatalogFiles"))
            {
                // Detach (or drop, when detach fails with SqlException 5120) runs first so the
                // database is no longer attached while its files are backed up; a failure here
                // stops before any file is touched.
                DetachSqlDatabase();

                _backupDsn.Backup();
                _backupDatabase.Backup();
                _backupDatabaseLog.Backup();
            }
        }

        internal override void RestoreBackupDatabaseCatalogFiles()
        {
            using (Logger.LogFunction(ClassName, "RestoreBackupDatabaseCatalogFiles"))
            {
                try
                {
                    // DropSqlDatabase does nothing when the catalog is absent, so restore works
                    // whether or not the database exists. Attach runs last, after all three files
                    // are back, and any failure is logged and rethrown with its stack trace
                    // intact.
                    DropSqlDatabase();

                    _backupDsn.Restore();
                    _backupDatabase.Restore();
                    _backupDatabaseLog.Restore();

                    AttachSqlDatabase();
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                    throw;
                }
            }
        }

        internal override void DeleteBackupDatabaseCatalogFiles()
        {
            using (Logger.LogFunction(ClassName, "DeleteBackupDatabaseCatalogFiles"))
            {
                try
                {
                    // Deletes run in order; if one throws, the later ones are skipped and the
                    // exception is logged and rethrown.
                    _backupDsn.DeleteBackup();
                    _backupDatabase.DeleteBackup();
                    _backupDatabaseLog.DeleteBackup();
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                    throw;
                }
            }
        }

        protected override SqlConnectionStringBuilder GetTestConnectionStringBuilder(CredentialBlob blob)
        {
            // Keeps whatever the base builder derives from the blob and replaces only server and
            // catalog, so the test connects to this instance's master database.
            SqlConnectionStringBuilder builder = base.GetTestConnectionStringBuilder(blob);
            builder.DataSource = ServerNameWithInstance;
            builder.InitialCatalog = "master";
            return builder;
        }

        protected override TestConnectionException ConvertToTestConnectionException(SqlException exception)
        {
            // Only the first error in the collection decides. -1 and 2 share the network message,
            // 4060 gets the admin message, and any other number falls back to the base mapping.
            switch (exception.Errors[0].Number)
            {
                case -1:
                case 2:
                    return new TestConnectionException(
                        ExceptionStrings.TestConnection_NetworkProblems, exception);
                case 4060:
                    return new TestConnectionException(
                        ExceptionStrings.TestConnection_NotSQLAdmin, exception);
                default:
                    return base.ConvertToTestConnectionException(exception);
            }
        }

        /// <summary>
        /// Adds two application exceptions in one group: the instance service executable for TCP
        /// and the browser service executable for UDP, each with "*" as the fourth argument.
        /// IConfigurationProvider is resolved again from the container here instead of using the
        /// field.
        /// </summary>
        private void OpenFirewallForSqlServer()
        {
            var config = Container.Resolve<IConfigurationProvider>();
            var firewallUtil = new FirewallUtil(Container);

            const NET_FW_IP_PROTOCOL_ protocolTcp = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            string firewallProgramPath = config.GetServiceExecPath(Strings.SqlExpress_FullInstanceName);
            // Service command lines may be quoted and carry arguments, so the executable path is
            // pulled out before it is given to the firewall.
            firewallProgramPath = GetExecPathFromCommandPath(firewallProgramPath,
                                                             Strings.FirewallException_SqlServerExpressName);
            firewallUtil.AddApplicationException(Strings.FirewallException_SqlServerExpressName,
                                                 Strings.FirewallException_SqlServerExpressDescription,
                                                 firewallProgramPath, "*", protocolTcp,
                                                 Strings.FirewallException_GroupName);

            const NET_FW_IP_PROTOCOL_ protocolUdp = NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
            // Same extraction for the browser service; an error here names the browser exception
            // instead.
            firewallProgramPath = config.GetServiceExecPath(Strings.SQLServerBroswer_ServiceName);
            firewallProgramPath = GetExecPathFromCommandPath(firewallProgramPath,
                                                             Strings.FirewallException_SqlServerBrowserName);
            firewallUtil.AddApplicationException(Strings.FirewallException_SqlServerBrowserName,
                                                 Strings.FirewallException_SqlServerBrowserDescription,
                                                 firewallProgramPath, "*", protocolUdp,
                                                 Strings.FirewallException_GroupName);
        }

        private string GetExecPathFromCommandPath(string fullExecPath, string firewallExceptionName)
        {
            // Leading and trailing whitespace is removed first. An unquoted value is returned as
            // is, with any arguments it contains.
            fullExecPath = fullExecPath.Trim();
            if (fullExecPath.StartsWith("\""))
            {
                // For a quoted value, the text between the first quote and the last quote is
                // returned. Example: `"C:\a.exe" -s` has its last quote at index 9, so the length
                // is 9 - 1 = 8 and Substring(1, 8) yields C:\a.exe. A lone opening quote gives -1
                // and an empty pair gives 0; both fail the > 0 test.
                int lastQuote = fullExecPath.LastIndexOf("\"") - 1;
                if (lastQuote > 0)
                {
                    fullExecPath = fullExecPath.Substring(1, lastQuote);
                }
                else
                {
                    // The error carries the CannotOpenFirewall code and names both the firewall
                    // exception and the offending path; it is logged before being thrown.
                    var e = new ServerConfigurationException(
                        ServerConfigurationErrorCode.CannotOpenFirewall,
                        ExceptionStrings.CannotOpenFireWall(firewallExceptionName,
                                                            ExceptionStrings.InvalidPath(fullExecPath)));
                    Logger.LogException(e);
                    throw e;
                }
            }
            return fullExecPath;
        }

        /// <summary>
        /// Creating a ServiceController does not contact the service, but reading Status throws
        /// when no service of that name exists. Any exception there is taken to mean not installed.
        /// </summary>
        private static bool IsObrotroSqlExpressInstalled()
        {
            try
            {
                var service = new ServiceController(Strings.SqlExpress_FullInstanceName);
                // ReSharper disable ReturnValueOfPureMethodIsNotUsed
                service.Status.ToString();
                // ReSharper restore ReturnValueOfPureMethodIsNotUsed
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void InstallSqlExpress()
        {
            using (Logger.LogFunction(ClassName, "InstallSqlExpress"))
            {
                // Resolves the fixed SID string to an account name through the native helper and
                // qualifies it with the machine name. The second account comes from the configured
                // credential, so both are passed to setup.
                string adminGroup = _windows.GetAccountNameFromStringSid("S-1-5-32-544");
                string adminAccount = AccountUtil.CreateAccount(adminGroup, Environment.MachineName);
                string neededAccount = AccountUtil.CreateAccount(CredentialBlob.UserName,
                                                                 CredentialBlob.DomainName);
                // Accounts A and B become A" "B; any surrounding quotes come from the options
                // format.
                string sqlAccounts = string.Join("\" \"", new[] {adminAccount, neededAccount});
                string installOptions = Strings.SqlExpress_InstallOptions(InstanceName, sqlAccounts);

                string sqlSetupDir = _configurationProvider.SqlSetupSourceDir;
                string installerExec = Path.Combine(sqlSetupDir, Strings.SqlExpress_InstallerExec);
                try
                {
                    // Pending reboots are hidden only while setup runs; the finally block restores
                    // them even when the run or the exit-code check throws. Setup is given up to
                    // one hour.
                    _configurationProvider.HidePendingReboots();
                    // execute
                    ShellResults result = ShellUtil.RunProcess(installerExec, installOptions, sqlSetupDir,
                                                               TimeSpan.FromHours(1));
                    // On a nonzero exit code, stderr takes precedence over stdout as the message,
                    // prefixed with the stream name and code, for example "StdErr, 1: text". If
                    // both streams are empty, no exception is raised.
                    if (result.ExitCode != 0)
                    {
                        string stdError = result.StdError;
                        if (!String.IsNullOrEmpty(stdError))
                        {
                            string message = "StdErr, " + result.ExitCode + ": " + stdError;
                            var exception = new InvalidOperationException(message);
                            Logger.LogException(exception);
                            throw exception;
                        }

                        string stdOut = result.StdOut;
                        if (!String.IsNullOrEmpty(stdOut))
                        {
                            string message = "StdOut, " + result.ExitCode + ": " + stdOut;
                            var exception = new InvalidOperationException(message);
                            Logger.LogException(exception);
                            throw exception;
                        }
                    }
                }
                finally
                {
                    _configurationProvider.RestorePendingReboots();
                }
            }
        }

        private void WaitForDatabaseToStart(TimeSpan timeout)
        {
            using (Logger.LogFunction(ClassName, "WaitForDatabaseToStart"))
            {
                // The start time is taken before the service wait, so both stages share one
                // budget. The service wait still receives the full timeout; if it uses most of it,
                // the loop may not run at all and the timeout exception follows. Example: with 10
                // minutes and the service up after 3, the loop polls for about 7 more.
                DateTime timeStarted = DateTime.Now;

                WaitForSqlServiceToStart(timeout);

                bool successfulConnection = false;
                string masterTableConnectionString = GetMasterTableConnectionString();
                // Each attempt opens a fresh connection to master and runs SELECT 1. A failure
                // sleeps five seconds before the next try; success ends the loop without sleeping.
                while (!successfulConnection && DateTime.Now - timeStarted < timeout)
                {
                    // Keep trying to connect every 5 seconds
                    using (var connection = new SqlConnection(masterTableConnectionString))
                    {
                        try
                        {
                            connection.Open();
                            var command = new SqlCommand("SELECT 1", connection);
                            command.ExecuteScalar();
                            successfulConnection = true;
                        }
                        catch (SqlException sqlException)
                        {
                            // Every SqlException is retried. The listed numbers are just not
                            // logged, while others have their number and message logged at info
                            // level.
                            switch (sqlException.Number)
                            {
                                case -1:
                                case 233:
                                case 109:
                                case 18461:
                                    break;
                                default:
                                    Logger.LogInfo(sqlException.Number + ": " + sqlException.Message);
                                    break;
                            }

                            Thread.Sleep(TimeSpan.FromSeconds(5));
                        }
                        catch (Exception exception)
                        {
                            // Non-SQL exceptions are also retried rather than rethrown.
                            Logger.LogInfo(exception.Message);
                            Thread.Sleep(TimeSpan.FromSeconds(5));
                        }
                        finally
                        {
                            if (connection.State == ConnectionState.Open)
                            {
                                connection.Close();
                            }
                        }
                    }
                }

                // The timeout names the instance service and the start action; it is logged, then
                // thrown.
                if (!successfulConnection)
                {
                    var exception = new ServerConfigurationException(ServerConfigurationErrorCode.ServiceTimedOut,
                                                                     ExceptionStrings.ServiceTimedOut(
                                                                         Strings.SqlExpress_FullInstanceName,
                                                                         ExceptionStrings.ServiceAction_Start));
                    Logger.LogException(exception);
                    throw exception;
                }
            }
        }

        private void WaitForCatalogFilesToComeOnline(TimeSpan timeout)
        {
            using (Logger.LogFunction(ClassName, "WaitForCatalogFilesToComeOnline"))
            {
                var timeStarted = DateTime.Now;

                // tableCreated survives across attempts, so once CREATE TABLE succeeds, a failed
                // DROP is retried on its own instead of recreating the table.
                bool tableCreated = false;
                bool completed = false;

                // The connection uses integrated security inside this impersonation and targets
                // DatabaseName rather than master. The check therefore passes only once the
                // configured account can create and drop a table in the database. Disposing the
                // context at the end of the using ends the impersonation.
                using (WindowsImpersonationContext user = _windows.LogonUser(CredentialBlob.UserName,
                                                                             CredentialBlob.DomainName,
                                                                             CredentialBlob.GetClearTextPassword))
                {
                    string connectionString = new SqlConnectionStringBuilder
                                                  {
                                                      DataSource = ServerNameWithInstance,
                                                      InitialCatalog = DatabaseName,
                                                      IntegratedSecurity = true
                                                  }.ConnectionString;

                    while (!completed && DateTime.Now - timeStarted < timeout)
                    {
                        using (SqlConnection connection = new SqlConnection(connectionString))
                        {
                            try
                            {
                                if (!tableCreated)
                                {
                                    // Table must exist before SQL will deattach
                                    var createCommand = new SqlCommand("CREATE TABLE ConfigTest (TestId int DEFAULT NULL)",
                                                                       connection);

                                    ExecuteNonQueryCommand(connection, createCommand);

                                    tableCreated = true;
                                }

                                SqlCommand dropCommand = new SqlCommand("DROP TABLE ConfigTest", connection);
                                ExecuteNonQueryCommand(connection, dropCommand);

                                completed = true;
                            }
                            catch (SqlException exception)
                            {
                                Logger.LogInfo(exception.Number + ": " + exception.Message);
                                // Try again
                                Thread.Sleep(TimeSpan.FromSeconds(5));
                            }
                        }
                    }

                    // Unlike the other waits, this timeout is thrown without being logged and
                    // names "SQL" rather than the instance service.
                    if (!completed)
                    {
                        throw new ServerConfigurationException(ServerConfigurationErrorCode.ServiceTimedOut,
                                                               ExceptionStrings.ServiceTimedOut(
                                                                   "SQL", ExceptionStrings.ServiceAction_Start));
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the service to reach a started state without starting it. TimedOut and Failed
        /// map to different error codes; any other status returns normally.
        /// </summary>
        private void WaitForSqlServiceToStart(TimeSpan timeout)
        {
            string name = Strings.SqlExpress_FullInstanceName;

            WindowsServiceStatus status = Utils.WindowsService.WaitFor(name,
                                                                       WaitForService.ToStart,
                                                                       timeout);
            if (status == WindowsServiceStatus.TimedOut)
            {
                var exception = new ServerConfigurationException(ServerConfigurationErrorCode.ServiceTimedOut,
                                                                 ExceptionStrings.ServiceTimedOut(name,
                                                                                                  ExceptionStrings.
                                                                                                      ServiceAction_Start
                                                                     ));
                Logger.LogException(exception);
                throw exception;
            }

            if (status == WindowsServiceStatus.Failed)
            {
                var exception = new ServerConfigurationException(ServerConfigurationErrorCode.ServiceFailedToStart,
                                                                 ExceptionStrings.ServiceFailedToStart(name));
                Logger.LogException(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Same status mapping as WaitForSqlServiceToStart, but asks the service to start first, so
        /// it also covers a stopped service.
        /// </summary>
        private void EnsureSqlServiceIsRunning(TimeSpan timeout)
        {
            string name = Strings.SqlExpress_FullInstanceName;

            WindowsServiceStatus status = Utils.WindowsService.Start(name,
                                                                     timeout);
            if (status == WindowsServiceStatus.TimedOut)
            {
                var exception = new ServerConfigurationException(ServerConfigurationErrorCode.ServiceTimedOut,
                                                                 ExceptionStrings.ServiceTimedOut(name,
                                                                                                  ExceptionStrings.
                                                                                                      ServiceAction_Start
                                                                     ));
                Logger.LogException(exception);
                throw exception;
            }

            if (status == WindowsServiceStatus.Failed)
            {
                var exception = new ServerConfigurationException(ServerConfigurationErrorCode.ServiceFailedToStart,
                                                                 ExceptionStrings.ServiceFailedToStart(name));
                Logger.LogException(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Server-level operations go through master on this instance with integrated security, so
        /// they run as the identity of the calling thread.
        /// </summary>
        private string GetMasterTableConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
                              {
                                  InitialCatalog = "master",
                                  DataSource = ServerNameWithInstance,
                                  IntegratedSecurity = true
                              };
            return builder.ConnectionString;
        }

        private void CreateSqlDatabase()
        {
            using (Logger.LogFunction(ClassName, "CreateSqlDatabase"))
            {
                // The database files are placed in IMADirectory, so a missing directory is
                // reported before the server is asked to create them there.
                if (!Directory.Exists(_configurationProvider.IMADirectory))
                {
                    var exception = new DirectoryNotFoundException(_configurationProvider.IMADirectory);
                    Logger.LogException(exception);
                    throw exception;
                }

                string connectionString = GetMasterTableConnectionString();

                using (var connection = new SqlConnection(connectionString))
                {
                    // The data and log files are named explicitly, so they land at the paths the
                    // backup helpers were built for.
                    string commandText = Strings.Sql_CreateDatabaseCommand(DatabaseName, DatabaseFullFilename,
                                                                           DatabaseFullLogFilename);
                    var command = new SqlCommand(commandText, connection);

                    ExecuteNonQueryCommand(connection, command);
                }
            }
        }

        private void DropSqlDatabase()
        {
            using (Logger.LogFunction(ClassName, "DropSqlDatabase"))
            {
                // Returns quietly when the catalog is absent. The existence check uses its own
                // connection, so the check and the drop run as two separate sessions.
                if (!DoesCatalogExist(DatabaseName))
                {
                    return;
                }

                string connectionString = GetMasterTableConnectionString();

                using (var connection = new SqlConnection(connectionString))
                {
                    var command = new SqlCommand(Strings.Sql_DropDatabaseCommand(DatabaseName),
                                                 connection);

                    ExecuteNonQueryCommand(connection, command);
                }
            }
        }

        private void AttachSqlDatabase()
        {
            using (Logger.LogFunction(ClassName, "AttachSqlDatabase"))
            {
                string connectionString = GetMasterTableConnectionString();

                using (var connection = new SqlConnection(connectionString))
                {
                    // The data file goes in @filename1 and the log file in @filename2. These are
                    // the paths the restore just wrote, passed as parameters rather than inside
                    // command text.
                    var command = new SqlCommand("sp_attach_db", connection) {CommandType = CommandType.StoredProcedure};
                    command.Parameters.Add(new SqlParameter("@dbname", DatabaseName));
                    command.Parameters.Add(new SqlParameter("@filename1", DatabaseFullFilename));
                    command.Parameters.Add(new SqlParameter("@filename2", DatabaseFullLogFilename));

                    ExecuteNonQueryCommand(connection, command);
                }
            }
        }

        private void DetachSqlDatabase()
        {
            using (Logger.LogFunction(ClassName, "DetachSqlDatabase"))
            {
                // A SqlException numbered 5120 from the detach is handled by dropping the catalog
                // instead. If that drop succeeds, the original exception is discarded and the
                // caller goes on to back up the files.
                try
                {
                    TryDetachSqlDatabase();
                }
                catch (SqlException exception)
                {
                    if (exception.Number == 5120)
                    {
                        try
                        {
                            DropSqlDatabase();
                        }
                        catch (Exception dropException)
                        {
                            Logger.LogException(dropException);
                            // Inside this nested catch the bare throw rethrows the drop exception,
                            // not the detach one.
                            throw;
                        }
                    }
                    else
                    {
                        Logger.LogException(exception);
                        throw;
                    }
                }
                catch (Exception exception)
                {
                    // A sibling catch does not see exceptions thrown from the SqlException handler
                    // above, so nothing is logged twice.
                    Logger.LogException(exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Both commands share one SqlConnection. This works because ExecuteNonQueryCommand opens
        /// and closes it around each command, leaving it closed for the next one. sp_detach_db is
        /// reached only if the Sql_DropConnections command succeeds.
        /// </summary>
        private void TryDetachSqlDatabase()
        {
            using (Logger.LogFunction(ClassName, "TryDetachSqlDatabase"))
            {
                if (!DoesCatalogExist(DatabaseName))
                {
                    return;
                }

                string connectionString = GetMasterTableConnectionString();

                using (var connection = new SqlConnection(connectionString))
                {
                    SqlCommand command = new SqlCommand(Strings.Sql_DropConnections(DatabaseName), connection);

                    ExecuteNonQueryCommand(connection, command);

                    command = new SqlCommand("sp_detach_db", connection) {CommandType = CommandType.StoredProcedure};
                    command.Parameters.Add(new SqlParameter("@dbname", DatabaseName));

                    ExecuteNonQueryCommand(connection, command);
                }
            }
        }

        /// <summary>
        /// The scalar from the Sql_QueryCatalogExist query is read as an int, and any non-zero
        /// value means the catalog exists. Each call opens and closes its own connection to master.
        /// </summary>
        private bool DoesCatalogExist(string databaseName)
        {
            string connectionString = GetMasterTableConnectionString();
            using (var connection = new SqlConnection(connectionString))
            {
                SqlCommand command = new SqlCommand(Strings.Sql_QueryCatalogExist(databaseName), connection);

                try
                {
                    connection.Open();
                    int result = (int) command.ExecuteScalar();
                    return (result != 0);
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the connection itself, so callers must pass it in closed. It is closed again
        /// afterwards even on failure, which lets the same connection object be reused for the next
        /// command. The affected-row count is discarded.
        /// </summary>
        private static void ExecuteNonQueryCommand(IDbConnection connection, IDbCommand command)
        {
            try
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
    }
}
