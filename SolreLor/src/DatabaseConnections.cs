/*
 * Manages one logging database connection through a small state machine and supplies the shared
 * plumbing for provider-specific subclasses. Open(bool) creates and opens the connection under
 * Lock.DbConnectState, probes it with a rolled-back transaction and reports the outcome to
 * OnConnectionEvent, which moves between Disconnected, Established and Reconnect. A failure starts
 * a background thread that retests the configured connection until it succeeds, then feeds
 * ConnectionEstablished back into the same state machine. The class also keeps the current
 * transaction, runs commands inside it, and creates the named query procedures when
 * OnLastTableInitialized is called; DatabaseCommand and TableColumn are the matching abstract
 * wrappers for commands and column DDL.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

using SolreLor;

namespace SolreLor
{
    internal abstract class DatabaseConnection
    {
        /// <summary>
        /// States of the machine driven by OnConnectionEvent; Reconnect means a reconnect thread
        /// has been requested, and Undefined has no transitions, so every event is ignored in it.
        /// </summary>
        internal enum DbConnectState
        {
            Undefined,
            Disconnected,       // initial state
            Established,
            Reconnect
        }

        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE read by IsPSEAndIMAFixAvailable; PSE_KEY and
        /// IMA_KEY are the value names checked there.
        /// </summary>
        private const string CONF_KEY = @"Software\Obrotro\ConfigurationLogging";
        private const string PSE_KEY = "PSE";
        private const string IMA_KEY = "IMA";

        /// <summary>
        /// Thread running ReconnectTask, or null; after construction it is changed only under
        /// Lock.ReconnectThread, by that thread itself and by StopReconnectThread.
        /// </summary>
        private Thread myReconnectThread;
        /// <summary>
        /// Open and ReconnectTask change this only while holding Lock.DbConnectState;
        /// GetConnectionState reads it without that lock.
        /// </summary>
        private DbConnectState myConnectionState;


        /// <summary>
        /// The one current transaction, or null; BeginTransaction replaces it, Commit and Rollback
        /// clear it, and ExecuteNonQueryCommand enlists new commands in it.
        /// </summary>
        private DbTransaction myDbTransaction;

        /// <summary>
        /// Null until Open(bool) creates it, and null again after CloseConnection or a failed open,
        /// so callers cannot assume it is set.
        /// </summary>
        internal DbConnection myDbConnection;

        internal DatabaseConnection()
        {
            myReconnectThread = null;
            myConnectionState = DbConnectState.Disconnected;
            myDbTransaction = null;
            myDbConnection = null;
        }

        /// <summary>
        /// Lets the wrapper be passed where a DbConnection is expected; it returns whatever the
        /// field holds at that moment, including null when no connection exists.
        /// </summary>
        public static implicit operator DbConnection(DatabaseConnection Connection)
        {
            return Connection.myDbConnection;
        }

        /// <summary>
        /// Each returns the body text that FindOrCreateProcedure places after the CREATE PROCEDURE
        /// header when OnLastTableInitialized builds the procedure of that name from the table's
        /// ObrotroLogPrefix.
        /// </summary>
        internal abstract string GetProcedureCodeFor_UpdateObjUid(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_UpdateStatus(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_GetLogEntries(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_GetLogObjects(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_GetLogRefs(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_GetRefsByKeys(string ObrotroLogPrefix);
        internal abstract string GetProcedureCodeFor_GetCounts(string ObrotroLogPrefix);

        /// <summary>
        /// Called by Open(bool) with the configured connection string; a null result or an
        /// exception is reported as InvalidConnectionString together with a ConnectionFailure
        /// event.
        /// </summary>
        internal abstract DbConnection CreateDbConnection(string ConnectionString);


        /// <summary>
        /// Provider-neutral signature for row-updated callbacks; a subclass wraps it in its
        /// provider's own handler type when it builds an adapter.
        /// </summary>
        internal delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
        internal abstract DbDataAdapter CreateDataAdapter(string CommandText, DatabaseConnection.RowUpdatedEventHandler HandleRowUpdated);
        internal abstract DbDataAdapter CreateDataAdapter(string CommandText);
        internal abstract DbCommand CreateCommand(string CommandText);
        internal abstract DatabaseCommand CreateDatabaseCommand(string CommandText);

        internal abstract DbCommand GetInsertCommand(TableAccess tableAccess);

        /// <summary>
        /// Returns true when the named procedure already exists, which makes FindOrCreateProcedure
        /// skip creation.
        /// </summary>
        internal abstract bool FindStoredProcedure(string procedureName, ref string ErrorMessage);

        internal abstract bool FindTable(TableAccess tableAccess, ref string ErrorMessage);
        /// <summary>
        /// Provider hook that CloseConnection calls first, while the connection and transaction
        /// fields are still set.
        /// </summary>
        internal abstract void OnConnectionClosed();

        internal abstract LogResult OnClearLog(TableAccess tableAccess, ref string ErrorMessage);

        internal abstract LogResult OnTestConnection(TableAccess tableAccess, ref string ErrorMessage);

        internal abstract LogResult OnInitializeFirstTable(TableAccess tableAccess, ref string ErrorMessage);

        internal abstract string GetRefreshCommandString(string shortTableName);

        internal abstract LogResult OnTableCreated(TableAccess tableAccess, ref string ErrorMessage);

        /// <summary>
        /// Column factories, so each provider returns its own TableColumn subclass, which supplies
        /// GetValueParameter and may override the DDL helpers.
        /// </summary>
        internal abstract TableColumn CreateTableColumn(string name, DbType datatype);
        internal abstract TableColumn CreateTableColumn(string name, DbType datatype, int datasize);
        internal abstract TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed);
        internal abstract TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier);

        /// <summary>
        /// Always logs DatabaseNotAvailable, then a second DatabaseConnectionFailed entry with the
        /// detail only when ErrorMessage is non-empty; OnConnectionEvent calls it on each move into
        /// Reconnect.
        /// </summary>
        private static void RaiseAlert(string ErrorMessage)
        {
            LogDatabaseConfiguration.WriteEventLog("", EventLogEntryType.Error, MessageIDs.DatabaseNotAvailable);
            if (ErrorMessage.Length > 0)
            {
                LogDatabaseConfiguration.WriteEventLog(ErrorMessage, EventLogEntryType.Error, MessageIDs.DatabaseConnectionFailed);
            }
        }

        /// <summary>
        /// Counterpart of RaiseAlert, logged when the machine leaves Reconnect through a successful
        /// reconnect or a configuration update.
        /// </summary>
        private static void AlertGone()
        {
            LogDatabaseConfiguration.WriteEventLog("", EventLogEntryType.Information, MessageIDs.DatabaseAvailable);
        }

        internal static void AlertSettingsChanged()
        {
            LogDatabaseConfiguration.WriteEventLog("", EventLogEntryType.Information, MessageIDs.DatabaseSettingsChanged);
        }

        /// <summary>
        /// OnConnectionEvent logs this when the disconnect timer fires in Established or Reconnect,
        /// and when the configuration changes in Established.
        /// </summary>
        internal static void WriteEventConnectionClosed()
        {
            LogDatabaseConfiguration.WriteEventLog("", EventLogEntryType.Information, MessageIDs.DatabaseConnectionClosed);
        }

        /// <summary>
        /// checks the PSE and IMA fix is available in the machine
        /// </summary>
        /// <returns>true if available; false if not</returns>
        internal bool IsPSEAndIMAFixAvailable()
        {
            try
            {
                // A missing key means neither value can be present, so the check fails at once.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(CONF_KEY);

                if (key == null)
                    return false;

                int val = 0;
                // ToString lets both a string value "1" and a numeric value 1 parse; a missing
                // value, text that is not an integer, or any number other than 1 returns false, so
                // PSE 1 with IMA 0 gives false.
                object objPSE = key.GetValue(PSE_KEY);
                if (objPSE != null)
                {
                    try
                    {
                        val = int.Parse(objPSE.ToString());
                        if (val != 1)
                            return false;
                    }
                    catch(Exception ex)
                    {
                        return false;
                    }
                }
                else
                    return false;

                // IMA gets the same test; only when both values equal 1 does the method reach
                // true.
                val = 0;
                object objIMA = key.GetValue(IMA_KEY);
                if (objIMA != null)
                {
                    try
                    {
                        val = int.Parse(objIMA.ToString());
                        if (val != 1)
                            return false;
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                }
                else
                    return false;

                return true;
            }
            catch (Exception exception)
            {
                // Any other failure, such as a registry access error, is traced and reported as
                // false rather than thrown.
                Trace.WriteLine("Exception caused : " + exception.Message);
                Trace.WriteLine("Exception StackTrace : " + exception.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Body of the background reconnect thread: it retests the configured connection every two
        /// seconds until a test succeeds or the state is already Established, holding
        /// Lock.ReconnectTask throughout so no second task can start meanwhile.
        /// </summary>
        private void ReconnectTask()
        {
            // The pause lets StartReconnectThread release Lock.ReconnectTask after Start; if the
            // lock is still held, by that caller or by another running task, TryEnter fails and
            // this thread ends without doing anything.
            Thread.Sleep(1000);

            if (!Monitor.TryEnter(Lock.ReconnectTask))
                return;

            // Records this thread so StopReconnectThread can find it; the outer finally block
            // clears it again on every exit path.
            Monitor.Enter(Lock.ReconnectThread);
            try
            {
                myReconnectThread = Thread.CurrentThread;
            }
            finally
            {
                Monitor.Exit(Lock.ReconnectThread);
            }

            try
            {
                bool bConnectOk = false;

                while (!bConnectOk)
                {
                    Monitor.Enter(Lock.DbConnectState);
                    try
                    {
                        Lock.DbConnectState.Init();
                        // Another path may have reconnected meanwhile; returning here still runs
                        // the outer finally, which clears the thread field and releases
                        // Lock.ReconnectTask.
                        if (myConnectionState == DbConnectState.Established)
                        {
                            Lock.DbConnectState.Exit();

                            return;
                        }
                        Lock.DbConnectState.Exit();
                    }
                    finally
                    {
                        Monitor.Exit(Lock.DbConnectState);
                    }

                    // The connection test runs without Lock.DbConnectState, which is held only
                    // while the state is read or changed.
                    LogResult logResult = LogDatabaseConfiguration.TestConfiguredConnection();

                    Monitor.Enter(Lock.DbConnectState);
                    try
                    {
                        Lock.DbConnectState.Init();
                        if (logResult == LogResult.Success)
                        {
                            // In Reconnect this event calls StopReconnectThread, which does not
                            // abort because the recorded thread is the current one, then logs
                            // AlertGone and sets Established.
                            OnConnectionEvent(DbConnectEvent.ConnectionEstablished, "");
                            bConnectOk = true;
                        }
                        else
                        {
                            // In Reconnect a failure event changes nothing, so the loop just
                            // retries.
                            OnConnectionEvent(DbConnectEvent.ConnectionFailure, "");
                            // The two-second wait happens while Lock.DbConnectState is held, so
                            // Open(bool) calls from other threads fail TryEnter and return
                            // ConnectionLost during it.
                            Thread.Sleep(2000);
                        }

                        Lock.DbConnectState.Exit();
                    }
                    finally
                    {
                        Monitor.Exit(Lock.DbConnectState);
                    }
                }
            }
            finally
            {
                // The field is cleared before Lock.ReconnectTask is released; in the opposite
                // order a newly started task could record itself and then have its entry
                // overwritten with null here.
                Monitor.Enter(Lock.ReconnectThread);
                try
                {
                    myReconnectThread = null;
                }
                finally
                {
                    Monitor.Exit(Lock.ReconnectThread);
                }
                Monitor.Exit(Lock.ReconnectTask);
            }

        }

        /// <summary>
        /// Starts a ReconnectTask thread unless Lock.ReconnectTask is taken, as it is while a task
        /// runs; the lock is released right after Start so the new thread can acquire it.
        /// </summary>
        internal void StartReconnectThread()
        {
            if (!Monitor.TryEnter(Lock.ReconnectTask))
                return;
            try
            {
                Thread thread = new Thread(new ThreadStart(this.ReconnectTask));
                if (thread != null)
                    thread.Start();
            }
            finally
            {
                Monitor.Exit(Lock.ReconnectTask);
            }
        }

        /// <summary>
        /// Aborts the recorded reconnect thread and forgets it, unless the caller is that thread,
        /// as when ReconnectTask reports success through OnConnectionEvent; with no thread recorded
        /// it does nothing.
        /// </summary>
        internal void StopReconnectThread()
        {
            Monitor.Enter(Lock.ReconnectThread);
            try
            {
                if (myReconnectThread != null && myReconnectThread != Thread.CurrentThread)
                {
                    myReconnectThread.Abort();
                    myReconnectThread = null;
                }
            }
            finally
            {
                Monitor.Exit(Lock.ReconnectThread);
            }
        }

        /// <summary>
        /// From Disconnected, success goes to Established and failure alerts, moves to Reconnect
        /// and starts the reconnect thread. Established closes the connection on failure before
        /// doing the same, and on a configuration update or the disconnect timer closes it and
        /// returns to Disconnected. Reconnect stops the thread on success, configuration update or
        /// timer. Events not listed for a state are ignored; Open and ReconnectTask call this while
        /// holding Lock.DbConnectState.
        /// </summary>
        internal void OnConnectionEvent(DbConnectEvent Event, String ErrorMessage)
        {
            switch (myConnectionState)
            {
                case DbConnectState.Disconnected:
                    switch (Event)
                    {
                        case DbConnectEvent.ConnectionEstablished:
                            myConnectionState = DbConnectState.Established;
                            break;

                        case DbConnectEvent.ConnectionFailure:
                            RaiseAlert(ErrorMessage);
                            myConnectionState = DbConnectState.Reconnect;
                            StartReconnectThread();
                            break;
                    }
                    break;

                case DbConnectState.Established:
                    switch (Event)
                    {
                        case DbConnectEvent.ConnectionEstablished:
                            break;
                        case DbConnectEvent.ConnectionFailure:
                            // Closing before entering Reconnect leaves myDbConnection null, so a
                            // later Open(bool) builds a new connection because the state is no
                            // longer Established.
                            CloseConnection(true);
                            RaiseAlert(ErrorMessage);
                            myConnectionState = DbConnectState.Reconnect;
                            StartReconnectThread();
                            break;

                        case DbConnectEvent.ConfigurationUpdated:
                        case DbConnectEvent.OnDisconnectTimer:
                            CloseConnection(true);
                            WriteEventConnectionClosed();
                            myConnectionState = DbConnectState.Disconnected;
                            break;
                    }
                    break;

                case DbConnectState.Reconnect:
                    switch (Event)
                    {
                        case DbConnectEvent.ConnectionEstablished:
                            StopReconnectThread();
                            AlertGone();
                            myConnectionState = DbConnectState.Established;
                            break;

                        // A configuration change abandons the retry loop and clears the alert; the
                        // next Open starts from Disconnected and reads the connection string
                        // again.
                        case DbConnectEvent.ConfigurationUpdated:
                            StopReconnectThread();
                            AlertGone();
                            myConnectionState = DbConnectState.Disconnected;
                            break;

                        case DbConnectEvent.ConnectionFailure:
                            break;

                        case DbConnectEvent.OnDisconnectTimer:
                            StopReconnectThread();
                            WriteEventConnectionClosed();
                            myConnectionState = DbConnectState.Disconnected;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing when there is no connection. Otherwise the provider hook runs first, then
        /// table access objects are closed if requested, then the transaction is disposed before
        /// its connection is closed and disposed.
        /// </summary>
        internal void CloseConnection(Boolean bInvalidateTableAccessObjects)
        {
            if (myDbConnection != null)
            {
                OnConnectionClosed();

                if (bInvalidateTableAccessObjects)
                    LogSourceObject.CloseAllTableAccessObjects();

                if (myDbTransaction != null)
                {
                    myDbTransaction.Dispose();
                    myDbTransaction = null;
                }
                myDbConnection.Close();
                myDbConnection.Dispose();
                myDbConnection = null;
            }
        }

        internal DbConnectState GetConnectionState()
        {
            return myConnectionState;
        }

        /// <summary>
        /// Probes the connection by starting and rolling back a ReadCommitted transaction, so any
        /// round-trip error becomes TransactionFailed with its message; a null connection fails
        /// without a probe.
        /// </summary>
        internal LogResult CheckConnection(ref String ErrorMessage)
        {
            ErrorMessage = "";

            if (myDbConnection == null)
                return LogResult.TransactionFailed;

            try
            {
                BeginTransaction();
            }
            catch (Exception e)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
                ErrorMessage = e.Message;
                return LogResult.TransactionFailed;
            }

            try
            {
                RollbackTransaction();
            }
            catch (Exception e)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
                ErrorMessage = e.Message;
                return LogResult.TransactionFailed;
            }
            return LogResult.Success;
        }

        /// <summary>
        /// Opens the existing myDbConnection under the requested impersonation; every exception,
        /// including one from a null connection, becomes OpenConnectionFailed with its message, and
        /// RevertToSelf runs only if ImpersonateUser reported that it took effect.
        /// </summary>
        internal LogResult Open(ImpersonationMode impersonationMode, ref String ErrorMessage)
        {
            ErrorMessage = "";
            LogResult logResult = LogResult.Success;

            Boolean bDidImpersonate = LogDatabaseConfiguration.s_Impersonation.ImpersonateUser(impersonationMode);

            try
            {
                myDbConnection.Open();
            }
            catch (Exception e)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
                ErrorMessage = e.Message;
                logResult = LogResult.OpenConnectionFailed;
            }

            if (bDidImpersonate == true)
                LogDatabaseConfiguration.s_Impersonation.RevertToSelf();

            return logResult;
        }

        /// <summary>
        /// Never blocks on Lock.DbConnectState: if another thread holds it, such as a reconnect
        /// task waiting between attempts, it returns ConnectionLost at once. Except for that early
        /// return and an Established connection that is kept, the outcome is reported through
        /// OnConnectionEvent.
        /// </summary>
        internal LogResult Open(Boolean TestEstablishedConnection, ref String ErrorMessage)
        {
            ErrorMessage = "";
            LogResult logResult = LogResult.Success;

            if (!Monitor.TryEnter(Lock.DbConnectState))
            {
                logResult = LogResult.ConnectionLost;
                return logResult;
            }

            // This Init and the Exit in the finally block are paired on every path that took the
            // lock, including the returns inside the try.
            Lock.DbConnectState.Init();
            try
            {
                if (myConnectionState == DbConnectState.Established)
                {
                    if (TestEstablishedConnection)
                    {
                        logResult = CheckConnection(ref ErrorMessage);
                        if (logResult != LogResult.Success)
                        {
                            // Closing and forcing Disconnected makes the recursive call take the
                            // create-and-open path below instead of returning early.
                            CloseConnection(true);

                            myConnectionState = DbConnectState.Disconnected;
                            // The recursive call re-enters the same monitor on this thread and
                            // already reports its own event, so the outer event changes nothing:
                            // after success the state is Established, where ConnectionEstablished
                            // is ignored, and after failure it is Reconnect, where
                            // ConnectionFailure is ignored.
                            logResult = Open(false, ref ErrorMessage);
                            if (logResult == LogResult.Success)
                                OnConnectionEvent(DbConnectEvent.ConnectionEstablished, ErrorMessage);
                            else
                                OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);
                        }
                    }
                    // Without a test, or after a passing one, the existing connection is kept and
                    // no event is raised.
                    return logResult;
                }

                try
                {
                    // Reaching here means the state is not Established, so a fresh connection
                    // object replaces the field.
                    myDbConnection = CreateDbConnection(LogDatabaseConfiguration.GetConnectString());
                    if (myDbConnection == null)
                    {
                        logResult = LogResult.InvalidConnectionString;
                        OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);
                        return logResult;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
                    if (myDbConnection != null)
                        myDbConnection.Dispose();
                    myDbConnection = null;
                    ErrorMessage = e.Message;
                    logResult = LogResult.InvalidConnectionString;
                    OnConnectionEvent(DbConnectEvent.ConnectionFailure, e.Message);
                    return logResult;
                }

                // With no mode learned yet, NewCredentials is tried first and Network second; the
                // first that opens is stored in s_impersonationMode so later opens skip the
                // probing. If both fail the mode stays None, ErrorMessage holds the Network
                // attempt's message, and the next call probes again.
                if (LogDatabaseConfiguration.s_impersonationMode == ImpersonationMode.None)
                {
                    logResult = Open(ImpersonationMode.NewCredentials, ref ErrorMessage);
                    if (logResult == LogResult.Success)
                        LogDatabaseConfiguration.s_impersonationMode = ImpersonationMode.NewCredentials;
                    else
                    {
                        logResult = Open(ImpersonationMode.Network, ref ErrorMessage);
                        if (logResult == LogResult.Success)
                            LogDatabaseConfiguration.s_impersonationMode = ImpersonationMode.Network;
                    }
                }
                else
                    logResult = Open(LogDatabaseConfiguration.s_impersonationMode, ref ErrorMessage);

                // A connection that failed to open is discarded so the next Open starts with a new
                // object; one that opened must still pass the transaction probe.
                if (logResult != LogResult.Success)
                {
                    myDbConnection.Dispose();
                    myDbConnection = null;
                }
                else
                    logResult = CheckConnection(ref ErrorMessage);

                if (logResult == LogResult.Success)
                    OnConnectionEvent(DbConnectEvent.ConnectionEstablished, ErrorMessage);
                else
                    OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);
            }
            finally
            {
                Lock.DbConnectState.Exit();
                Monitor.Exit(Lock.DbConnectState);
            }

            return logResult;
        }

        internal DbTransaction GetTransaction()
        {
            return myDbTransaction;
        }

        internal void BeginTransaction()
        {
            // Needs an open connection; it replaces myDbTransaction without looking at any
            // transaction already stored there.
            myDbTransaction = myDbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        internal void CommitTransaction()
        {
            // Without a transaction this does nothing; afterwards the field is cleared so later
            // commands run outside a transaction until the next BeginTransaction.
            if (myDbTransaction != null)
            {
                myDbTransaction.Commit();
                myDbTransaction = null;
            }
        }

        internal void RollbackTransaction()
        {
            // Same contract as CommitTransaction: nothing happens without a transaction, and the
            // field is cleared after rolling back.
            if (myDbTransaction != null)
            {
                myDbTransaction.Rollback();
                myDbTransaction = null;
            }
        }

        /// <summary>
        /// Overridable mapping from a logical object name to the name used in the database; the
        /// base returns it unchanged.
        /// </summary>
        internal virtual String GetDatabaseObjectName(String objectName)
        {
            return objectName;
        }


        /// <summary>
        /// Creates the procedure only when FindStoredProcedure reports it missing; an existing
        /// procedure is left as it is, even if its body differs from procedureCode.
        /// </summary>
        internal LogResult FindOrCreateProcedure(String procedureName, String comment, String procedureCode, ref String ErrorMessage)
        {
            ErrorMessage = "";

            Trace.WriteLine("DatabaseConnection.FindOrCreateProcedure(): Looking for procedure '" + procedureName + "'");
            if (FindStoredProcedure(procedureName, ref ErrorMessage))
                return LogResult.Success;

            // The newline after the comment keeps the SQL line comment from swallowing the header;
            // with prefix Log_ the second line reads CREATE PROCEDURE Log_GetCounts followed by
            // the body.
            String commandText = comment + " \n"
                + "CREATE PROCEDURE " + procedureName + " " + "\n"
                + procedureCode;

            // Runs inside the current transaction, if any; this resets ErrorMessage, so any
            // message left by FindStoredProcedure is replaced by the creation result.
            LogResult logResult = ExecuteNonQueryCommand(commandText, LogResult.CreateProcedureFailed, ref ErrorMessage);

            if (logResult != LogResult.Success)
                return logResult;

            Trace.WriteLine("DatabaseConnection.FindOrCreateProcedure(): Created procedure '" + procedureName + "'");
            return logResult;
        }


        /// <summary>
        /// Ensures the seven query procedures exist, each named with the table's ObrotroLogPrefix.
        /// Procedures are created in the listed order, and the first failure stops the sequence and
        /// is returned.
        /// </summary>
        internal LogResult OnLastTableInitialized(TableAccess tableAccess, ref String ErrorMessage)
        {
            ErrorMessage = "";

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "UpdateObjUid";
                String comment = "-- updates the ObjectUid column in the Object table";

                String procedureCode = GetProcedureCodeFor_UpdateObjUid(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;
            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "UpdateStatus";
                String comment = "-- updates the Status column in the LogEntry table";

                String procedureCode = GetProcedureCodeFor_UpdateStatus(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;
            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "GetLogEntries";
                // Each extra comment line starts with its own "--" after the newline, so the whole
                // block stays a SQL comment ahead of the CREATE PROCEDURE header.
                String comment = "-- reads the LogEntry data using DateTime, and UserName filters  \n"
                                + "-- from the LogEntry-table";

                String procedureCode = GetProcedureCodeFor_GetLogEntries(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;
            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "GetLogObjects";
                String comment = "-- reads the LogEntry and Object data (including ObjectId) using DateTime, UserName, ObjectType, and ObjectName filters   \n"
                                + "-- joining LogEntry-, Object-tables";

                String procedureCode = GetProcedureCodeFor_GetLogObjects(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;
            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "GetLogRefs";
                String comment = "-- reads the LogEntry and Object data (including ObjectId) using DateTime, UserName, and ObjectType filters   \n"
                                + "-- joining LogEntry-, Object-, and Reference-tables";

                String procedureCode = GetProcedureCodeFor_GetLogRefs(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;
            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "GetRefsByKeys";
                String comment = "-- reads a ReferenceList records associated with an object";

                String procedureCode = GetProcedureCodeFor_GetRefsByKeys(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;

            }

            {
                String procedureName = tableAccess.ObrotroLogPrefix + "GetCounts";
                String comment = "-- executes combined queries as Log Entries, Objects and references but\n-- returns counts instead of rows. Used for time estimates.";

                String procedureCode = GetProcedureCodeFor_GetCounts(tableAccess.ObrotroLogPrefix);

                LogResult logResult = (FindOrCreateProcedure(procedureName, comment, procedureCode, ref ErrorMessage));
                if (logResult != LogResult.Success)
                    return logResult;

            }

            return LogResult.Success;
        }

        /// <summary>
        /// Runs the command and maps any exception to the caller's FailureStatus. scalar is left
        /// unchanged when the command fails.
        /// </summary>
        internal static LogResult ExecuteScalar(IDbCommand Command, LogResult FailureStatus, ref object scalar, ref String ErrorMessage)
        {
            try
            {
                scalar = Command.ExecuteScalar();
            }
            catch (Exception e)
            {
                Trace.WriteLine("ExecuteScalar: " + e);
                ErrorMessage = e.Message;
                return FailureStatus;
            }
            return LogResult.Success;
        }

        internal static LogResult ExecuteNonQueryCommand(IDbCommand Command, LogResult FailureStatus, ref String ErrorMessage)
        {
            // ErrorMessage is cleared first, then any exception becomes FailureStatus with its
            // message; the trace also records the command text.
            ErrorMessage = "";
            try
            {
                Command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Trace.WriteLine("ExecuteNonQueryCommand: " + Command.CommandText + "\nException: " + e);
                ErrorMessage = e.Message;
                return FailureStatus;
            }
            return LogResult.Success;
        }

        /// <summary>
        /// Builds a command for the text on this connection, enlists it in the current transaction,
        /// or in none when GetTransaction returns null, runs it and disposes it; null text returns
        /// InvalidParameter before any command is created.
        /// </summary>
        internal LogResult ExecuteNonQueryCommand(String commandText, LogResult failureStatus, ref String ErrorMessage)
        {
            ErrorMessage = "";

            if (commandText == null)
                return LogResult.InvalidParameter;

            LogResult logResult;

            DbTransaction dbTransaction = GetTransaction();

            DbCommand dbCommand = CreateCommand(commandText);
            dbCommand.Transaction = dbTransaction;

            logResult = ExecuteNonQueryCommand(dbCommand, failureStatus, ref ErrorMessage);

            dbCommand.Dispose();

            return logResult;
        }
        //DatabaseConnection
    }


    /// <summary>
    /// Provider-neutral wrapper around a DbCommand; the constructor leaves Command unset, so a
    /// subclass must assign it before the conversion or the setters are used.
    /// </summary>
    internal abstract class DatabaseCommand
    {
        internal DbCommand Command;

        internal abstract DbParameter AddParameter(TableColumn column);
        internal abstract DbParameter AddParameter(String ParameterName, DbType Db_Type, int Size, String SourceColumn, Boolean isUsedForProcedureCall);
        /// <summary>
        /// Lets the wrapper be returned or passed as a DbCommand; the OLE DB GetInsertCommand
        /// relies on this to return its result.
        /// </summary>
        public static implicit operator DbCommand(DatabaseCommand DatabaseCmd)
        {
            return DatabaseCmd.Command;
        }

        /// <summary>
        /// A plain method, since the class does not implement IDisposable, so callers cannot use a
        /// using statement and must call it themselves.
        /// </summary>
        internal void Dispose()
        {
            Command.Dispose();
        }

        /// <summary>
        /// Write-only pass-throughs to the wrapped command.
        /// </summary>
        internal DbTransaction Transaction
        {
            set
            {
                Command.Transaction = value;
            }
        }

        internal DbConnection Connection
        {
            set
            {
                Command.Connection = value;
            }
        }

        protected DatabaseCommand()
        {
        }
    }


    /// <summary>
    /// Describes one table column for DDL generation and insert parameter binding; the virtual
    /// definition methods produce the parts of the column clause and a provider subclass can
    /// override them.
    /// </summary>
    internal abstract class TableColumn
    {
        protected string myName;
        protected bool myIsIdentity;
        protected bool myIsNullAllowed;
        protected bool myIsTimestamp;
        protected DbType myDatatype;
        protected int myDatasize;

        /// <summary>
        /// Placeholder text that the OLE DB insert builder puts in the VALUES list for this column.
        /// </summary>
        internal abstract string GetValueParameter();

        /// <summary>
        /// Defaults: not nullable, size 0, neither identity nor timestamp; only the size
        /// constructor sets a length and only the specifier constructor can set identity or
        /// timestamp.
        /// </summary>
        internal TableColumn(string name, DbType datatype)
        {
            myName = name;
            myIsNullAllowed = false;
            myDatatype = datatype;
            myIsIdentity = false;
            myIsTimestamp = false;
            myDatasize = 0;
        }

        internal TableColumn(string name, DbType datatype, bool isNullAllowed)
        {
            myName = name;
            myIsNullAllowed = isNullAllowed;
            myDatatype = datatype;
            myIsIdentity = false;
            myIsTimestamp = false;
            myDatasize = 0;
        }

        internal TableColumn(string name, DbType datatype, int datasize)
        {
            myName = name;
            myIsNullAllowed = false;
            myDatatype = datatype;
            myIsIdentity = false;
            myIsTimestamp = false;
            myDatasize = datasize;
        }

        internal TableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
        {
            myName = name;
            myIsNullAllowed = isNullAllowed;
            myDatatype = datatype;
            // One specifier marks the column as identity or as timestamp, never both.
            myIsIdentity = (specifier == DatatypeSpecifier.Identity);
            myIsTimestamp = (specifier == DatatypeSpecifier.DbTimestamp);
            myDatasize = 0;
        }

        /// <summary>
        /// A String of size 50 gives nvarchar(50), size 0 gives bare nvarchar, and any unlisted
        /// type gives an empty string, which GetColumnDefinition leaves as a gap.
        /// </summary>
        internal virtual String GetDatatypeDefinition()
        {
            switch (myDatatype)
            {
                case DbType.BigInteger: return "BigInteger";
                case DbType.DateTime: return "DateTime";
                case DbType.Integer: return "Integer";

                case DbType.String:
                    {
                        if (myDatasize == 0)
                            return "nvarchar";
                        return "nvarchar(" + myDatasize.ToString() + ")";
                    }

                case DbType.Text: return "ntext";
            }

            return "";
        }

        /// <summary>
        /// String and Text both map to string; any unlisted value returns typeof(Type).
        /// </summary>
        internal virtual System.Type GetSystemDatatype()
        {
            switch (myDatatype)
            {
                case DbType.BigInteger: return typeof(Int64);
                case DbType.DateTime: return typeof(DateTime);
                case DbType.Integer: return typeof(Int32);
                case DbType.String: return typeof(string);
                case DbType.Text: return typeof(string);
            }
            return typeof(Type);
        }

        internal virtual String GetIdentityDefinition()
        {
            if (myIsIdentity)
                return "IDENTITY";
            return "";
        }

        internal virtual String GetTimestampDefinition()
        {
            // Timestamp columns get a UTC default so the database fills them, which is why the OLE
            // DB insert builder leaves them out.
            if (myIsTimestamp)
                return "DEFAULT GETUTCDATE()";
            return "";
        }

        internal virtual String GetNullDefinition()
        {
            if (myIsNullAllowed)
                return "NULL";
            return "NOT NULL";
        }

        /// <summary>
        /// Fields are joined with single spaces, so an empty part inside leaves a double space; the
        /// ends are trimmed. For example, "Id BigInteger IDENTITY NOT NULL".
        /// </summary>
        internal virtual String GetColumnDefinition()
        {
            // A non-null timestamp column named Created yields "Created DateTime  NOT NULL DEFAULT
            // GETUTCDATE()", with two spaces where the empty identity part sits; trailing spaces
            // from empty last parts are removed by Trim.
            String columnDefinition = myName + " " +
                                      GetDatatypeDefinition() + " " +
                                      GetIdentityDefinition() + " " +
                                      GetNullDefinition() + " " +
                                      GetTimestampDefinition();

            columnDefinition = columnDefinition.Trim();
            return columnDefinition;
        }

        internal String GetName()
        {
            return myName;
        }

        internal DbType GetDatatype()
        {
            return myDatatype;
        }

        internal int GetDatasize()
        {
            return myDatasize;
        }

        internal Boolean IsIdentity()
        {
            return myIsIdentity;
        }

        internal bool IsDbTimestamp()
        {
            return myIsTimestamp;
        }
    }
}
