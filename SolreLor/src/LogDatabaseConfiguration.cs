using System.Data.OracleClient;
using System.Data.SqlClient;
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.EnterpriseServices;
using Microsoft.Win32;

namespace SolreLor
{
    [ClassInterface(ClassInterfaceType.None), ComVisible(true), Guid("b52bd401-ae78-3837-a253-d81228e987a2"),
    	ComponentAccessControl(true)]
    public partial class LogDatabaseConfiguration : ServicedComponent, ILogDatabaseConfiguration
    {
    	// COM InterfaceMethod: IsDatabaseConfigured()
        //   Database configuration state. This is an application state -- is there configured
        //   database?
        [ComVisible(true), SecurityRole("ObrotroLogAdministration")]
        public bool IsDatabaseConfigured()
        {
            // Read without a lock. The flag is never cleared again after the first successful
            // configuration.
            return s_IsConfigured;
        }
    	// COM InterfaceMethod: IsReconnecting()
        //   Call this function to query if the application is making re-connection to any database right now.
        [ComVisible(true), SecurityRole("ObrotroLogAdministration")]
        public bool IsReconnecting()
        {
            bool result = false;

            lock (Lock.DbConnectState)
            {
                Lock.DbConnectState.Init();

                // s_DatabaseConnection may hold a stale object once it is invalid, so it is read
                // only while valid.
                if (s_DatabaseConnectionValid)
                {
                    result = s_DatabaseConnection.GetConnectionState() == DatabaseConnection.DbConnectState.Reconnect;
                }

                Lock.DbConnectState.Exit();
            }
            
            return result;
        }

        // UpdateDatabaseConfiguration()
        //   The caller must pass all the new connect settings. This function inform if the log
        //   databases must be invalidated and re-opened.
        internal LogResult UpdateDatabaseConfiguration(out bool bModified, string farmName, Int64 siteId, LogDatabaseType databaseType, LogAuthenticationMode authenticationMode, string userId, string password, string connectText)
        {
            bModified = false;

            // From now on, one SolreLor is allowed to write log message to one farmName.
            if (s_farmName != "" && farmName != s_farmName)
            {
                return LogResult.InvalidConfiguration;
            }

            // This rewrites connectText in place, so the comparison and storage below use the
            // normalized string, credentials included.
            LogResult result = VerifyAndCreateConnectString(databaseType, authenticationMode, userId, password, ref connectText);

            if (result != LogResult.Success)
            {
                return result;
            }

            if (authenticationMode == LogAuthenticationMode.Integrated)
            {
                if (userId.Length > 0)
                {
                    // This function does nothing if the user credential is the same as the cached one.
                    if (s_Impersonation.HasUserChanged(userId, password))
                    {
                        Impersonation tempImpersonation = new Impersonation();
                        // NewCredentials is tried first and Network only if it fails. Either one
                        // succeeding proves the account is valid.
                        if (tempImpersonation.ImpersonateUser(userId, password, ImpersonationMode.NewCredentials) == false
                            && (tempImpersonation.ImpersonateUser(userId, password, ImpersonationMode.Network) == false))
                        {
                            return LogResult.ImpersonateUserFailed;
                        }
                        tempImpersonation.RevertToSelf();

                        // The account is cached only after a successful logon, so a wrong password
                        // never replaces good cached credentials.
                        s_Impersonation.SetAccountInfo(userId, password);
                    }
                }
                else
                {
                    return LogResult.InvalidConnectionParameter;
                }
            }

            // Update the database connection object state
            if (s_SiteId != siteId)
            {
                bModified = true;
            }
            else if (s_DatabaseType != databaseType)
            {
                bModified = true;
            }
            else if (s_AuthenticationMode != authenticationMode)
            {
                bModified = true;
            }
            else if (s_UserId != Encrypt(userId))
            {
                // Compare the encrypted user ID.
                bModified = true;
            }
            else if (Decrypt(s_Password) != password)
            {
                bModified = true;
            }
            else if (Decrypt(s_ConnectText) != connectText)
            {
                bModified = true;
            }

            // If modified, store the new settings.
            if (bModified == true)
            {
                // Any change resets the impersonation mode, so the next connection chooses it
                // again.
                s_impersonationMode = ImpersonationMode.None;

                s_SiteId = siteId;
                s_DatabaseType = databaseType;
                s_AuthenticationMode = authenticationMode;
                s_UserId = Encrypt(userId);
                s_Password = Encrypt(password);
                s_ConnectText = Encrypt(connectText);
            }

            // The farm name is stored only once every check has passed, so a refused call binds
            // no farm.
            s_farmName = farmName;

            // Set even when nothing changed, so a call with the same settings still marks the
            // database as configured.
            s_IsConfigured = true;

            return LogResult.Success;
        }

    	// COM InterfaceMethod: SetDatabaseConfiguration()
        //   SetDatabaseConfiguration() is called whenever any of the database configuration parameters are changed.
        [ComVisible(true), SecurityRole("ObrotroLogAdministration")]
        public LogResult SetDatabaseConfiguration(string farmName, Int64 siteId, LogDatabaseType databaseType, LogAuthenticationMode authenticationMode, string userId, string password, string connectText)
        {
            bool bModified;
            LogResult result = LogResult.Success;

            // The configuration lock is taken before DbConnectState. This must match the order
            // used in DisconnectTask.
            lock (Lock.DatabaseConfiguration)
            {
                Lock.DatabaseConfiguration.Init();

                result = UpdateDatabaseConfiguration(out bModified, farmName, siteId, databaseType, authenticationMode, userId, password, connectText);

                if (result == LogResult.Success)
                {
                    if (bModified == true)
                    {
                        // Notify the settings are changed to other threads.
                        DatabaseConnection.AlertSettingsChanged();

                        lock (Lock.DbConnectState)
                        {
                            Lock.DbConnectState.Init();
                            if (s_DatabaseConnectionValid)
                            {
                                // Notify the changed connection string. This instance cannot be used any longer without
                                // recreating the connection with the new parameter.

                                // A Site ID of -1 is reported as a connection failure.
                                if (siteId == -1)
                                {
                                    // Site ID -1 is a value that callers pass in to report a
                                    // failure. Any other change is reported as a configuration
                                    // update.
                                    s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.ConnectionFailure, "");
                                }
                                else
                                {
                                    s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.ConfigurationUpdated, "");
                                }

                                // Invalidating makes the next OpenConnection build a new instance
                                // of the current database type.
                                s_DatabaseConnectionValid = false;
                            }
                            Lock.DbConnectState.Exit();
                        }
                    }
                }

                Lock.DatabaseConfiguration.Exit();
            }

            return result;
        }

        internal static LogResult TestConnectionTask(
            string tableNamePrefix,
            LogDatabaseType databaseType,
            LogAuthenticationMode authenticationMode,
            string userId,
            string password,
            string connectText,
            ref string ErrorMessage)
        {
            ErrorMessage = "";

            LogResult result = LogResult.Success;

            DatabaseConnection newConnection = null;

            // Attempt to connect DB server. This is the first attempt plus to see if the server is alive.
            // First, access with the indicated process credential
            result = OpenConnection(ImpersonationMode.NewCredentials, databaseType, authenticationMode, userId, password, connectText, ref newConnection, ref ErrorMessage);

            // Network is tried only after NewCredentials fails. ErrorMessage holds the message
            // from the last attempt.
            if (result != LogResult.Success)
            {
                // Second, access with other methods
                result = OpenConnection(ImpersonationMode.Network, databaseType, authenticationMode, userId, password, connectText, ref newConnection, ref ErrorMessage);
            }

            // Test the connection again.
            if (result == LogResult.Success && tableNamePrefix.Length != 0)
            {
                TableAccessLogEntry testTable = new TableAccessLogEntry();
                testTable.TableNamePrefix = tableNamePrefix;
                testTable.Connection = newConnection;

                result = testTable.AddColumnsToTableDefinition();
                if (result == LogResult.Success)
                {
                    // The table test runs inside a transaction that is rolled back, so it writes
                    // nothing.
                    newConnection.BeginTransaction();

                    result = newConnection.OnTestConnection(testTable, ref ErrorMessage);

                    newConnection.RollbackTransaction();
                }

                testTable.Close();
            }
            // This is reached on both success and failure, so any partly opened temporary
            // connection is closed. The shared connection is never touched.
            if (newConnection != null)
            {
                // Release the temporary connection.
                newConnection.CloseConnection(false);
            }
            return result;
        }

    	// TestConfiguredConnection()
        //   Tests the database connection with the currently configured settings.
        internal static LogResult TestConfiguredConnection()
        {
            LogDatabaseType databaseType = LogDatabaseType.None;
            LogAuthenticationMode authenticationMode = LogAuthenticationMode.None;

            string userId = "";
            string password = "";
            string connectText = "";
            string ErrorMessage = "";

            LogResult result = LogResult.Success;

            // Minimize lock time PER SolreLor
            lock (Lock.DatabaseConfiguration)
            {
                Lock.DatabaseConfiguration.Init();

                // When not configured, no connection is tested and this result is returned.
                if (s_IsConfigured == false)
                {
                    result = LogResult.InvalidConfiguration;
                }
                else
                {
                    databaseType = s_DatabaseType;
                    authenticationMode = s_AuthenticationMode;

                    // Using the cached information is the most convenient way to run basic test
                    // of the database connection.
                    userId = Decrypt(s_UserId);
                    // The settings are copied out under the lock so the slow connection test runs
                    // without holding it.
                    password = Decrypt(s_Password);
                    connectText = Decrypt(s_ConnectText);
                }

                Lock.DatabaseConfiguration.Exit();
            }

            if (result == LogResult.Success)
                result = TestConnectionTask("", databaseType, authenticationMode, userId, password, connectText, ref ErrorMessage);
            return result;
        }
    }
}
