using System;
using System.Runtime.InteropServices;

namespace SolreLor
{
    /// <summary>
    /// Specifies the log event type.
    /// </summary>
    [ComVisible(true)]
    [Guid("b6e8fe6e-0b95-347b-874b-d089d8bb0040")]
    public enum LogEventType
    {
        /// <summary>Not defined.</summary>
        None,
        /// <summary>Log entry has been created.</summary>
        LogEntryCreated,
        /// <summary>Log has been cleared.</summary>
        LogCleared,
        /// <summary>Log has been purged.</summary>
        LogPurged
    }

    /// <summary>
    /// Specifies the log (objects and reference list) admin task type.
    /// </summary>
    [ComVisible(true)]
    [Guid("15c6da03-6eff-3081-86ae-423d428725db")]
    public enum LogAdminTaskType
    {
        /// <summary>Not defined.</summary>
        None,
        /// <summary>New object has been created.</summary>
        Create,
        /// <summary>Existing object has been modified.</summary>
        Modify,
        /// <summary>Existing object has been deleted.</summary>
        Delete
    }

    /// <summary>
    /// Specifies the configuration database type.
    /// </summary>
    [ComVisible(true)]
    [Guid("0340100d-e486-3831-a285-65dd822d725b")]
    public enum LogDatabaseType
    {
        /// <summary>Not defined.</summary>
        None,
        /// <summary>Database type is SQL Server.</summary>
        SQLServer,
        /// <summary>Database type is Oracle.</summary>
        Oracle,
        /// <summary>Database type is DB2.</summary>
        DB2
    }

    /// <summary>
    /// Specifies the configuration database authentication mode.
    /// </summary>
    [ComVisible(true)]
    [Guid("237a4c8b-c58e-36ab-b550-c8bcc4373324")]
    public enum LogAuthenticationMode
    {
        /// <summary>Not defined.</summary>
        None,
        /// <summary>Native mode (Using user name and password).</summary>
        Native,
        /// <summary>Integrated mode (Windows authentication).</summary>
        Integrated,
        /// <summary>Windows group authentication mode.</summary>
        ServerPrincipalGroup
    }

    /// <summary>
    /// Specifies the log entry status.
    /// </summary>
    [ComVisible(true)]
    [Guid("0d6d819b-b4e5-38eb-96b4-3582ba966c69")]
    public enum LogEntryStatus
    {
        /// <summary>Log entry has been successfully processed.</summary>
        Success = 0,
        /// <summary>
        /// Log entry has been created, but its final status is unknown yet.
        /// </summary>
        Unconfirmed = 1,
        /// <summary>Log entry processing has failed.</summary>
        Failure = 2
    }

    /// <summary>
    /// Specifies the return code.
    /// </summary>
    [ComVisible(true)]
    [Guid("24ffeb71-c97a-398b-ab91-def1d91f46d3")]
    public enum LogResult
    {
        /// <summary>Function succeeded.</summary>
        Success,
        /// <summary>Invalid input parameter to the function.</summary>
        InvalidParameter,
        /// <summary>Invalid configuration database in the system registry.</summary>
        InvalidConfiguration,
        /// <summary>Invalid connection string.</summary>
        InvalidConnectionString,
        /// <summary>Invalid connection parameter.</summary>
        InvalidConnectionParameter,
        /// <summary>Impersonation of user account failed.</summary>
        ImpersonateUserFailed,
        /// <summary>Open database connection failed.</summary>
        OpenConnectionFailed,
        /// <summary>Transaction operation failed.</summary>
        TransactionFailed,
        /// <summary>Create table failed.</summary>
        CreateTableFailed,
        /// <summary>Create index failed.</summary>
        CreateIndexFailed,
        /// <summary>Alter table failed.</summary>
        AlterTableFailed,
        /// <summary>Clear table failed.</summary>
        ClearTableFailed,
        /// <summary>Insert row failed.</summary>
        InsertFailed,
        /// <summary>Update row failed.</summary>
        UpdateFailed,
        /// <summary>Connection has been lost.</summary>
        ConnectionLost,
        /// <summary>An internal error.</summary>
        InternalError,
        /// <summary>XML database schema is invalid.</summary>
        XmlValidationFailed,
        /// <summary>Read from database failed.</summary>
        ReadFailed,
        /// <summary>Create sequence failed.</summary>
        CreateSequenceFailed,
        /// <summary>Create trigger failed.</summary>
        CreateTriggerFailed,
        /// <summary>Create stored procedure failed.</summary>
        CreateProcedureFailed,
        /// <summary>Create stored procedure package failed.</summary>
        CreatePackageFailed,
        /// <summary>Execute stored procedure failed.</summary>
        ExecuteStoredProcedureFailed,
        /// <summary>Database type is not supported.</summary>
        DatabaseNotSupported,
        /// <summary>Farm is not configured.</summary>
        FarmNotConfigured,
        /// <summary>Connected farm is different than the farm logged before.</summary>
        FarmNameMismatch
    }

    /// <summary>
    /// Specifies SQL Server version supported version.
    /// </summary>
    internal enum SqlServerVersion
    {
        /// <summary>
        /// Each entry takes its numeric value from its position, so ServerNotSupported is 0 and is
        /// also the default of an uninitialized field. A version check that never assigns a value
        /// therefore reads as unsupported rather than as a usable server. Keep this entry first so
        /// that the fallback holds. The list names SQL Server 2000 and 2005 only. A newer server
        /// reports as unsupported unless an entry is added here and the code that maps server
        /// versions to these values is extended to match.
        /// </summary>
        ServerNotSupported,
        /// <summary>
        /// Values rise with the server version, so Server2000 is 1 and Server2005 is 2. A
        /// comparison such as version &gt;= Server2005 depends on this ascending order. New
        /// versions should be appended after Server2005 rather than inserted between existing
        /// entries, or those comparisons change meaning.
        /// </summary>
        Server2000,
        Server2005
    }

    /// <summary>
    /// Specifies Oracle server supported version.
    /// </summary>
    internal enum OracleServerVersion
    {
        /// <summary>
        /// As with SqlServerVersion, ServerNotSupported is 0, the default value, so an Oracle
        /// server whose version was never recognized falls back to unsupported. It must stay first.
        /// Oracle is the only other server type listed here. DB2 appears in LogDatabaseType but has
        /// no version enum, and LogResult.DatabaseNotSupported is the code that covers database
        /// types without support.
        /// </summary>
        ServerNotSupported,
        /// <summary>
        /// Server9_2 is 1 and Server10_2 is 2, so ordered comparisons between versions hold only
        /// while entries stay ascending. The underscore stands in for the dot in the version
        /// number, because a dot is not allowed in an identifier. Append any newer release after
        /// Server10_2.
        /// </summary>
        Server9_2,
        Server10_2
    }

    /// <summary>
    /// Specifies message ids.
    /// </summary>
    internal enum MessageIDs
    {
        /// <summary>Invalid value.</summary>
        None,
        /// <summary>Database is not available.</summary>
        DatabaseNotAvailable,
        /// <summary>Database is available.</summary>
        DatabaseAvailable,
        /// <summary>Database settings have been changed in registry.</summary>
        DatabaseSettingsChanged,
        /// <summary>Database connection failed.</summary>
        DatabaseConnectionFailed,
        /// <summary>Database connection closed.</summary>
        DatabaseConnectionClosed,
        /// <summary>Database write failed.</summary>
        DatabaseWriteFailed
    }
}
