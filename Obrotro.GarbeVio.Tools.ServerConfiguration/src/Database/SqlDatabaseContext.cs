using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke;
using Unity;
using Strings = Obrotro.GarbeVio.Tools.ServerConfiguration.Strings;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Database
{
    /// <summary>
    /// Represents a custom SQL Database context (provider).
    /// </summary>
    public class SqlDatabaseContext : DatabaseContext
    {
        const string ClassName = "SqlDatabaseContext";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">The dependency injection container that houses the required dependencies for the Database Context</param>
        public SqlDatabaseContext(IUnityContainer container) : this(container, false)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="container">The dependency injection container that houses the required dependencies for the Database Context</param>
        /// <param name="isDbmsOwnedByObrotro">Determines if the database context is owned by Obrotro in any Obrotro Backup/Port forward scenarios. False by default.</param>
        protected SqlDatabaseContext(IUnityContainer container, bool isDbmsOwnedByObrotro) : base(container, Strings.DatabaseContext_SqlImaDriverName, isDbmsOwnedByObrotro)
        {
            // Defaults to Windows authentication as the current process user on this machine;
            // callers override these for a user name and password sign-in.
            ApplicationName = Strings.SqlServer_ApplicationName;
            UserId = Environment.UserName;
            MachineName = Environment.MachineName;
            AuthenticateThroughWindows = true;
        }

        /// <summary>
        /// The identifier of the database user.
        /// </summary>
        public string UserId
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The custom name of the Obrotro SQL database driver.
        /// </summary>
        public string DriverName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The name of the Obrotro configuration database.
        /// </summary>
        public string DatabaseName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The application name to use in a DSN.
        /// </summary>
        public string ApplicationName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The name of the Obrotro server machine.
        /// </summary>
        public string MachineName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The name of the SQL database server to connect to.
        /// </summary>
        public virtual string DatabaseServerName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The instance of the database server to connect to. If it is a default instance, this can be null. Otherwise, it must be the instance name only (no server name or slashes or anything).
        /// </summary>
        public string InstanceName
        {
            get { return Get<String>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Determines whether or not it should authenticate to the database through windows (i.e. trusted connection) or by specified user name and password.
        /// </summary>
        public bool AuthenticateThroughWindows
        {
            get { return Get<Boolean>(); }
            set { Set(value); }
        }

        /// <summary>
        /// The representation of the server name with instance name.
        /// </summary>
        protected string ServerNameWithInstance
        {
            get
            {
                // A default instance gives just the server name; a named one gives
                // "server\instance", e.g. "DB01" and "FARM" become "DB01\FARM".
                return DatabaseServerName + (!string.IsNullOrEmpty(InstanceName) ? "\\" + InstanceName : string.Empty);
            }
        }

        /// <summary>
        /// Creates the physical files used in storing Obrotro configuration data.
        /// </summary>
        internal override void CreateObrotroDatabaseCatalogFiles()
        {
        }

        /// <summary>
        /// Creates the system specific Data Source Name (DSN) content.
        /// </summary>
        /// <returns>A <see cref="String"/> containing the content of a Data Source Name.</returns>
        /// <see cref="SqlDsnBuilder"/>
        internal override string CreateDsnContent()
        {
            using (var functionLogger = Logger.LogFunction<String>(ClassName))
            {
                // The DSN and the test connection both use ServerNameWithInstance, so an
                // instance name affects the DSN text and the connection test alike.
                SqlDsnBuilder builder = new SqlDsnBuilder
                {
                    Driver = DriverName,
                    Database = DatabaseName,
                    ApplicationName = ApplicationName,
                    UserId = UserId,
                    Server = ServerNameWithInstance,
                    TrustedConnection = AuthenticateThroughWindows
                };

                // Assigning through ReturnValue lets the function logger record the produced DSN
                // text when it is disposed.
                return functionLogger.ReturnValue = builder.ToString();
            }
        }

        /// <summary>
        /// Tests the connection to the SqlServer based database.
        /// </summary>
        /// <exception cref="TestConnectionException">Thrown when the connection to the database cannot be established.</exception>
        internal sealed override void TestConnection()
        {
            using (Logger.LogFunction(ClassName))
            {
                // builder to test the connection
                SqlConnectionStringBuilder builder = GetTestConnectionStringBuilder(CredentialBlob);
                // if we should try to authenticate with the windows credential gotten
                if (AuthenticateThroughWindows)
                {
                    // logon as user (with proper rights)
                    UnsafeNativeWindowsMethods w32 = Container.Resolve<UnsafeNativeWindowsMethods>();
                    try
                    {
                        // The test runs while impersonating the supplied Windows account, so
                        // integrated security signs in as that account and not the process user;
                        // the impersonation ends when the using block exits.
                        using (w32.LogonUser(CredentialBlob.UserName, CredentialBlob.DomainName, CredentialBlob.GetClearTextPassword))
                        {
                            // do test
                            TestConnectionString(builder.ConnectionString);
                        }
                    }
                    catch (Win32Exception)
                    {
                        // Win32Exception comes from the sign-in step, so it is reported as an
                        // invalid user rather than as a database failure.
                        var exception = new TestConnectionException(ExceptionStrings.TestConnection_InvalidUser);
                        Logger.LogException(exception);
                        throw exception;
                    }
                }
                else
                {
                    // no credential logon, just do the test
                    TestConnectionString(builder.ConnectionString);
                }
            }
        }

        /// <summary>
        /// Gets the SQL connection builder used for testing the connection to the SqlDatabase.
        /// </summary>
        /// <param name="blob">The credential blob object that stores and represents the user credentials</param>
        /// <returns></returns>
        protected virtual SqlConnectionStringBuilder GetTestConnectionStringBuilder(CredentialBlob blob)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = ServerNameWithInstance,
                InitialCatalog = DatabaseName
            };
            
            // if authentication should happen via windows; i.e. use trusted connection
            if (AuthenticateThroughWindows)
            {
                // With integrated security no user name or password is put in the connection
                // string; the identity comes from the impersonated Windows account.
                builder.IntegratedSecurity = true;
            }
            else // otherwise do not trust the connection as authenticated
            {
                // The password is placed in clear text in the connection string for SQL
                // authentication.
                builder.UserID = blob.UserName;
                builder.Password = blob.GetClearTextPassword;
            }
            return builder;
        }

        /// <summary>
        /// This method takes an <see cref="SqlException"/> and converts it to the more user friendly <see cref="TestConnectionException"/> with a detailed message, or sets it to the default message/exception (from the Exception parameter) if it cannot be matched.
        /// </summary>
        /// <param name="exception">The <see cref="SqlException"/> thrown when <see cref="IDatabaseContext.TestConnection"/> is called.</param>
        protected virtual TestConnectionException ConvertToTestConnectionException(SqlException exception)
        {
            // http://msdn.microsoft.com/en-us/library/cc645603.aspx is used for reference to the exceptions.
            int errorCode = exception.Errors[0].Number;
            // Only the first error in the collection is examined; additional errors in the same
            // exception are not mapped.
            switch (errorCode)
            {
                // Timeout Exceptions
                case -1:
                // Network Problems
                case 2:
                    // Timeouts (-1) and network errors (2) share one message asking the user to
                    // check the server name.
                    return
                        new TestConnectionException(ExceptionStrings.TestConnection_NetworkProblemsCheckName,
                                                    exception);

                // Database specified in the connection string is not available on the server.
                case 4060:
                    // The user will probably have been able to connect 
                    // because the master database is always available.
                    return
                        new TestConnectionException(
                            ExceptionStrings.TestConnections_CannotOpenDatabase(DatabaseName),
                            exception);

                // Login failed
                case 18452:
                    // The original SqlException is not attached as the inner exception here or in
                    // the next case, so its details appear only in the log.
                    return
                        new TestConnectionException( /* The login is from an untrusted domain and cannot be used with Windows authentication.*/
                            ExceptionStrings.TestConnection_LoginFailed);

                // Cannot log in as the user, or cannot find the user name.
                case 18456:
                    return
                        new TestConnectionException(
                            ExceptionStrings.TestConnection_InvalidUser);

                // Unmapped error numbers keep the server's own message and the original exception.
                default:
                    return new TestConnectionException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Tests the connection string to the Sql database by opening a connection and doing a <c>select 1</c> to verify that the database is accessible.
        /// </summary>
        /// <param name="connectionString">The connection to open to the database.</param>
        /// <exception cref="TestConnectionException">The exception thrown if there is an issue connecting to the database.</exception>
        private void TestConnectionString(string connectionString)
        {
            // connection to the database
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    // open the connection
                    connection.Open();
                    // do a fake data call on the server
                    SqlCommand command = new SqlCommand("SELECT 1", connection);
                    // Opening alone can succeed against a reachable server, so a trivial query
                    // confirms the named database actually answers.
                    command.ExecuteScalar();
                }
                catch (SqlException exception) // if an error occured while testing the connection
                {
                    var exceptionToThrow = ConvertToTestConnectionException(exception);

                    // The raw error number is logged alongside the friendly message because the
                    // friendly text can hide which error occurred.
                    Logger.LogException("{0} (Error: {1})", exceptionToThrow, exception.Errors[0].Number);
                    throw exceptionToThrow;
                }
                    // close the connection
                finally
                {
                    // only if connection was open
                    if (connection.State == ConnectionState.Open)
                    {
                        // The using block would also dispose the connection; this closes it
                        // explicitly only when Open succeeded.
                        connection.Close(); // close connection
                    }
                }
            }
        }
    }
}
