using System;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Data.Common;
using System.Security;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Data;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Win32;
using SolreLor;

namespace SolreLor
{
    #region LogDatabaseConfiguration "Internal" FUNCTIONS
    public partial class LogDatabaseConfiguration : ServicedComponent
    {
        // Instance of DatabaseConnection. Null indicates that the instance must be created.
        internal static DatabaseConnection s_DatabaseConnection = null;
        
        // Flag used to indicate the DatabaseConnection instance validity.
        // We do not want to create and destroy DatabaseConnection instance constantly.

        private static bool s_DatabaseConnectionValid = false;
        
    #region ******************** Impersonation ********************

        /// <summary>
        /// Set only after UpdateDatabaseConfiguration succeeds. IsDatabaseConfigured reports it,
        /// and TestConfiguredConnection refuses to run while it is false.
        /// </summary>
        private static bool s_IsConfigured = false;

        internal static Impersonation s_Impersonation = null;

        /// <summary>
        /// UpdateDatabaseConfiguration resets this to None whenever a stored setting changes.
        /// </summary>
        internal static ImpersonationMode s_impersonationMode = ImpersonationMode.None;

        /// <summary>
        /// If no access to SQL database over 5 minutes, disconnect database and
        /// close out all open connections.
        /// </summary>
        private static System.Timers.Timer s_DisconnectTimer = null;

        /// <summary>
        /// Ctor - called when parent classes Ctor executes
        /// </summary>
        public LogDatabaseConfiguration()
        {
            // Set up Trace
            Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out));

            // Set to true to send all debug output to all Trace listeners.
            Trace.AutoFlush = true;

            // Set up disconnect timer
            if (s_DisconnectTimer == null)
            {
                s_DisconnectTimer = new System.Timers.Timer();
                // The interval is in milliseconds, so 300000 ms is 5 minutes. The timer starts
                // disabled; it only runs once StartDisconnectTimer is called.
                s_DisconnectTimer.Interval = 300000d;       // 5 minutes
                // The handler is static, and the timer is made once per process. Later instances
                // reuse it and its single subscription.
                s_DisconnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnDisconnectTimerElapsed);
            }

            // The impersonation cache is shared by all instances. It is kept if it already exists,
            // so the cached account survives a new instance.
            if (s_Impersonation == null)
            {
                s_Impersonation = new Impersonation();
            }
            // Creating an instance clears the configured state. The caller must call
            // SetDatabaseConfiguration again before IsDatabaseConfigured returns true.
            s_impersonationMode = ImpersonationMode.None;

            s_DatabaseConnectionValid = false;
            s_IsConfigured = false;

            s_SiteId = 0;
            s_farmName = "";

            // The host name and SID are read once per process and kept by later instances. An
            // empty string and null both count as unset.
            if (s_HostName == "" || s_HostName == null)
            {
                s_HostName = SystemInformation.ComputerName;
            }

            if (s_HostId == "" || s_HostId == null)
            {
                // If the SID lookup throws, it is only traced. HostId stays empty, and the next
                // instance tries the lookup again.
                try
                {
                    s_HostId = AccountInfo.GetSid(s_HostName);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + ex);
                }
            }
        }

        // Event handler for database disconnect timer.
        private static void OnDisconnectTimerElapsed(System.Object sender, ElapsedEventArgs e)
        {
            // Instantiate background thread
            Thread WorkerThread = new Thread(DisconnectTask);

            // Start disconnect task on background thread
            if (WorkerThread != null)
            {
                // Stop timer from elapsing
                StopDisconnectTimer();

                // Start background thread
                WorkerThread.Start();
            }
        }

        // Start disconnect timer
        internal static bool StartDisconnectTimer()
        {
            // Reset timer in case already running
            if (s_DisconnectTimer.Enabled) StopDisconnectTimer();

            // Both Enabled and Start are set. After the Stop above, this restarts the full
            // 5-minute countdown, so each call delays the disconnect.
            s_DisconnectTimer.Enabled = true;
            s_DisconnectTimer.Start();

            return true;
        }

        // Stop disconnect timer
        internal static void StopDisconnectTimer()
        {
            // Returns at once when the timer is already stopped, so calling this twice does no
            // harm.
            if (s_DisconnectTimer.Enabled == false) return;

            s_DisconnectTimer.Stop();
            s_DisconnectTimer.Enabled = false;
        }

        public static void DisconnectTask()
        {
            // Locks are taken in a fixed order: DatabaseConfiguration first, then DbConnectState,
            // as in SetDatabaseConfiguration. Keep the same order everywhere to avoid deadlock.
            lock (Lock.DatabaseConfiguration)
            {
                Lock.DatabaseConfiguration.Init();

                lock (Lock.DbConnectState)
                {
                    Lock.DbConnectState.Init();

                    // Uses the shared connection without checking s_DatabaseConnectionValid, so
                    // the connection must exist before the timer is started.
                    s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.OnDisconnectTimer, "");

                    Lock.DbConnectState.Exit();
                }

                Lock.DatabaseConfiguration.Exit();
            }
        }

        /// <summary>
        /// Decrypts on every read. The key lives only in memory, so the value can be read back only
        /// by this process.
        /// </summary>
        internal static string UserId
        {
            get
            {
                return Decrypt(s_UserId);
            }
        }

        internal static string HostName
        {
            get
            {
                return s_HostName;
            }
        }

        internal static string HostId
        {
            get
            {
                return s_HostId;
            }
        }

        internal static Int64 SiteId
        {
            get
            {
                return s_SiteId;
            }
        }

        internal static string FarmName
        {
            get
            {
                return s_farmName;
            }
            set
            {
                s_farmName = value;
            }
        }

        // WriteEventLog()
        //   This function writes an event log.
        //
        // Arguments
        //   EventText  This is the additional message you want to include with the event.
        //   EventType  This is the classification of event you are logging.
        //              Possible values  Information, Warning, Error
        //   EventID    This is the application specific event code that helps categorize this event.
        //                 
        // This signature allows for the easy creation of events in the Windows EventLog.
        
        internal static void WriteEventLog(string EventText, EventLogEntryType EventType, MessageIDs EventID)
        {
            try
            {
                // The EventLog object is made on first use and reused after that. "." means the
                // local machine.
                if (s_EventLog == null)
                {
                    s_EventLog = new EventLog();
                    s_EventLog.Source = s_EventSource;
                    s_EventLog.Log = s_EventLogName;
                    s_EventLog.MachineName = ".";
                }

                // Any failure to write, such as an unregistered source or missing rights, is only
                // traced. Logging never throws to the caller.
                s_EventLog.WriteEntry(EventText, EventType, (int)EventID);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": WriteEventLog, " + ex);
            }
        }

        #region  Private Attributes

        private static LogDatabaseType s_DatabaseType = LogDatabaseType.SQLServer;
        private static LogAuthenticationMode s_AuthenticationMode = LogAuthenticationMode.Integrated;

        private static AesCryptoServiceProvider s_CryptoProvider = null;
        private static string s_UserId = "";
        /// <summary>
        /// s_UserId and s_ConnectText are also stored as encrypted Base64 text. An empty value is
        /// stored as "", because Encrypt does not encrypt empty input.
        /// </summary>
        private static string s_Password = "";      // stored as encrypted blob
        private static string s_ConnectText = "";

        private static string s_EmptyString = "";

        private static EventLog s_EventLog = null;
        private static string s_EventSource = "Obrotro Configuration Logging";
        private static string s_EventLogName = "Application";

        private static string s_HostName = "";
        private static string s_HostId = "";

        private static Int64 s_SiteId = 0;
        private static string s_farmName = "";

        #endregion

        /// <summary>
        /// The key and IV are created once per process and never saved. Data encrypted here cannot
        /// be decrypted after a restart.
        /// </summary>
        private static bool CreateCryptoProvider()
        {
            if (s_CryptoProvider != null)
            {
                return true;
            }
            try
            {
                s_CryptoProvider = new AesCryptoServiceProvider();

                // Create runtime key and runtime initialization vector
                s_CryptoProvider.GenerateKey();
                // The IV is fixed for the whole process. Equal plain text therefore always gives
                // equal cipher text, which UpdateDatabaseConfiguration relies on when it compares
                // encrypted user IDs.
                s_CryptoProvider.GenerateIV();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": CreateCryptoProvider, " + ex);
                return false;
            }

            return true;
        }

        internal static string Encrypt(string plainText)
        {
            // assert plainText is not NIL
            if (plainText.Length == 0)
            {
                // Null input throws a NullReferenceException here. Empty input returns "" without
                // creating the provider.
                return s_EmptyString;
            }

            if (CreateCryptoProvider() == false)
            {
                // This means that the cryptography framework in the .NET environment is corrupted
                // and the entire computer should be examined further.
                // Nonetheless, this could be a side effect of OutOfMemory exception.
                // attempts to re-create object handles may magically restore the environment.

                return s_EmptyString;
            }

            // Convert the input plain text into an array
            try
            {
                // The text is encoded as UTF-16, so "ab" becomes 4 bytes. The cipher pads this to
                // one 16-byte AES block, which is 24 Base64 characters.
                Byte[] bPlainText = System.Text.Encoding.Unicode.GetBytes(plainText);

                // Encrypt the input plain text
                ICryptoTransform ctEncrypt = s_CryptoProvider.CreateEncryptor();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, ctEncrypt, CryptoStreamMode.Write);
                cs.Write(bPlainText, 0, bPlainText.Length);
                // FlushFinalBlock writes the padded last block. Without it, the output would be
                // short by that block.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": Encrypt, " + ex);
                // On failure this returns "", the same value used for empty input, so callers
                // cannot tell the two cases apart.
                return "";
            }
        }

        internal static string Decrypt(string encryptedText)
        {
            if (encryptedText.Length == 0)
            {
                return s_EmptyString;
            }

            if (CreateCryptoProvider() == false)
            {
                // This means that the cryptography framework in the .NET environment is corrupted
                // and the entire computer should be examined further.
                // Nonetheless, this could be a side effect of OutOfMemory exception.
                // attempts to re-create object handles may magically restore the environment.
                return s_EmptyString;
            }

            // Convert the encrypted text into an array
            try
            {
                // Input that is not Base64, or that was encrypted under another key, throws. Both
                // cases are traced and return "".
                Byte[] bCipherText = Convert.FromBase64String(encryptedText);

                // Decrypt the input text
                ICryptoTransform ctDecrypt = s_CryptoProvider.CreateDecryptor();
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, ctDecrypt, CryptoStreamMode.Write);
                cs.Write(bCipherText, 0, bCipherText.Length);
                cs.FlushFinalBlock();
                // Must use the same UTF-16 encoding as Encrypt, or the text will not round-trip.
                return System.Text.Encoding.Unicode.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": Decrypt, " + ex);
                return "";
            }
        }

        // VerifyAndCreateConnectString()
        //   This function builds "connect string" from the given parameters. All the bad
        //   parameter names are considered to be security attack here, e.g. server name,
        //   user ID, password.
        //
        internal static LogResult VerifyAndCreateConnectString(LogDatabaseType DatabaseType, LogAuthenticationMode AuthenticationMode, string UserId, string Password, ref string connectText)
        {
            // Remove enclosing white spaces and check invalid parameters here
            char[] Semicolon = ";".ToCharArray();
            // The connection text must not be null, and the caller's ref value is rewritten in
            // place.
            string[] StringSplit = null;
            string Item = null;
            string ItemUpper = null;

            // "128" is enough for describing multiple DB servers being mirrored to each other.
            StringSplit = connectText.Split(Semicolon, 128);

            // Reject any item that sets credentials or Integrated Security. Those keys are added
            // only from the dedicated parameters below.
            foreach (string parameterPair in StringSplit)
            {
                // Security check of the given parameter
                ItemUpper = parameterPair.Trim().ToUpper();
                // The check is case-insensitive and ignores leading spaces, because the item is
                // trimmed and upper-cased first.
                if (ItemUpper.StartsWith("USER ID"))
                {
                    return LogResult.InvalidConnectionString;
                }
                if (ItemUpper.StartsWith("PASSWORD"))
                {
                    return LogResult.InvalidConnectionString;
                }
                if (ItemUpper.StartsWith("INTEGRATED SECURITY"))
                {
                    return LogResult.InvalidConnectionString;
                }
            }

            // A user ID is required for both authentication modes. It is checked only after the
            // connection text passes the scan above.
            if (UserId == null || UserId.Length == 0)
            {
                return LogResult.InvalidConnectionParameter;
            }

            // Every item gets back a ";". For example, "Data Source=x;" splits into "Data
            // Source=x" and "", which rebuilds as "Data Source=x;;".
            connectText = "";
            
            foreach (string parameterPair in StringSplit)
            {
                // Even if I use TrimEnd(new char[]{';'}) here, there is some possibility that will remove some of
                // the necessary semicolons in the middle of the string. Therefore, append semicolon here again.
                connectText = connectText + parameterPair + ";";
            }

            if (AuthenticationMode == LogAuthenticationMode.Native)
            {
                StringBuilder credentials = new StringBuilder();
                // AppendKeyValuePair quotes values that contain ";" or "=", so a password cannot
                // inject extra keys.
                DbConnectionStringBuilder.AppendKeyValuePair(credentials, "User ID", UserId);
                credentials.Append(";");
                DbConnectionStringBuilder.AppendKeyValuePair(credentials, "Password", Password);
                credentials.Append(";");
                connectText = connectText + credentials.ToString();
            }
            else if (AuthenticationMode == LogAuthenticationMode.Integrated)
            {
                if (DatabaseType == LogDatabaseType.Oracle)
                {
                    // OracleClient expects True here, while SqlClient accepts SSPI. Any other
                    // database type reaches the SSPI branch.
                    connectText = "Integrated Security=True;" + connectText;
                }
                else
                {
                    connectText = "Integrated Security=SSPI;" + connectText;
                }
            }

            return LogResult.Success;
        }
        /// <summary>
        /// Returns "" if nothing is configured or if decryption fails.
        /// </summary>
        internal static string GetConnectString()
        {
            return Decrypt(s_ConnectText);
        }
        internal static DatabaseConnection CreateDatabaseConnection(LogDatabaseType DatabaseType)
        {
            switch (DatabaseType)
            {
                case LogDatabaseType.SQLServer:
                    return new SqlDatabaseConnection();
                case LogDatabaseType.Oracle:
                    return new OracleDatabaseConnection();
                default:
                    // Any type that is not SQL Server or Oracle, including None, falls back to OLE
                    // DB.
                    return new OleDbDatabaseConnection();
            }
        }

        // OpenConnection()
        //   This function ensures that the shared DatabaseConnection instance exists
        //   and opens it.
        //
        // Arguments
        //   TestEstablishedConnection
        //      Truthful value means that the connection should be tested for the
        //      reliability of the established connection rather than the establishment
        //      of any new connection.
        internal static DatabaseConnection OpenConnection(ref LogResult Result, bool TestEstablishedConnection, ref string ErrorMessage)
        {
            ErrorMessage = "";
            Result = LogResult.Success;

            // Ensure that the instance of the DatabaseConnection exists.
            lock (Lock.DbConnectState)
            {
                Lock.DbConnectState.Init();

                if (s_DatabaseConnectionValid == false)
                {
                    // The connection is rebuilt only after SetDatabaseConfiguration marks it
                    // invalid, so it picks up the current s_DatabaseType.
                    s_DatabaseConnection = CreateDatabaseConnection(s_DatabaseType);
                    if (s_DatabaseConnection == null)
                    {
                        Result = LogResult.InternalError;
                        // Returns from inside lock(): the Monitor is released, but
                        // Lock.DbConnectState.Exit is skipped.
                        return null;
                    }

                    s_DatabaseConnectionValid = true;
                }

                Lock.DbConnectState.Exit();
            }

            // Open runs outside DbConnectState. Another thread may replace s_DatabaseConnection
            // between the lock and this call.
            Result = s_DatabaseConnection.Open(TestEstablishedConnection, ref ErrorMessage);
            return s_DatabaseConnection;
        }

        internal static LogResult OpenConnection(
            ImpersonationMode impersonationMode,
            LogDatabaseType databaseType,
            LogAuthenticationMode authenticationMode,
            string userId,
            string password,
            string connectText,
            ref DatabaseConnection TempDatabaseConnection,
            ref string ErrorMessage)
        {
            ErrorMessage = "";
            TempDatabaseConnection = null;

            LogResult Result = LogResult.Success;

            // We must impersonate the user in this temporary context for integrated authentication.
            Impersonation tempImpersonation = new Impersonation();
            if (authenticationMode == LogAuthenticationMode.Integrated)
            {
                // Integrated logon needs an account to impersonate. In native mode the credentials
                // go in the connection text.
                if (userId.Length > 0)
                {
                    if (tempImpersonation.ImpersonateUser(userId, password, impersonationMode) == false)
                    {
                        return LogResult.ImpersonateUserFailed;
                    }
                }
                else
                {
                    return LogResult.InvalidConnectionParameter;
                }
            }

            // Open a temporary connection with the given parameters.
            try
            {
                Result = OpenConnection(databaseType, connectText, ref TempDatabaseConnection, ref ErrorMessage);
            }
            finally
            {
                // Revert runs even if the inner OpenConnection throws.
                tempImpersonation.RevertToSelf();
            }
            return Result;
        }

        /// <summary>
        /// Opens a temporary connection and verifies that a transaction can be started on it.
        /// </summary>
        internal static LogResult OpenConnection(LogDatabaseType DatabaseType, string connectText, ref DatabaseConnection TempDatabaseConnection, ref string ErrorMessage)
        {
            ErrorMessage = "";

            // Create the connection object for the given database type.
            TempDatabaseConnection = CreateDatabaseConnection(DatabaseType);

            // Check the validity of the input connect string
            try
            {
                // Creation fails here for a malformed connection text, before any network access.
                TempDatabaseConnection.myDbConnection = TempDatabaseConnection.CreateDbConnection(connectText);
            }
            catch (Exception Ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + Ex);
                ErrorMessage = Ex.Message;
                // A failure leaves the half-built connection in the ref argument. The caller is
                // responsible for closing it.
                return LogResult.InvalidConnectionString;                
            }

            try
            {
                TempDatabaseConnection.myDbConnection.Open();
            }
            catch (Exception Ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + Ex);
                ErrorMessage = Ex.Message;
                return LogResult.OpenConnectionFailed;
            }

            try
            {
                // Beginning a transaction checks that the account can work with the database, not
                // only log on.
                TempDatabaseConnection.BeginTransaction();
            }
            catch (DbException dbEx)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + dbEx);
                ErrorMessage = dbEx.Message;
                return LogResult.TransactionFailed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + ex);
                ErrorMessage = ex.Message;
                return LogResult.TransactionFailed;
            }

            // The test transaction is always rolled back, so the check leaves no changes behind.
            TempDatabaseConnection.RollbackTransaction();

            return LogResult.Success;
        }
        #endregion ******************** Database Connection ********************
    }
    #endregion LogDatabaseConfiguration "Internal" FUNCTIONS
}
