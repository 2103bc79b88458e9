using System;
using System.Runtime.InteropServices;

namespace SolreLor
{
    /// <summary>
    /// Defines the interface for log sources.
    /// </summary>
    [Guid("ab6b0c97-ab93-3a1c-8cb7-4e0979a89597")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ILogSource
    {
        /// <summary>
        /// Configures the log source.
        /// </summary>
        /// <param name="tableNamePrefix">Log table name prefix.</param>
        /// <param name="xsdSchemaCode">Data model schema.</param>
        /// <returns>Error code.</returns>
        LogResult Init(string tableNamePrefix, string xsdSchemaCode);

        /// <summary>
        /// Free resources associated with the log source.
        /// </summary>
        void Destroy();

        /// <summary>
        /// Clears the log database.
        /// </summary>
        /// <param name="farmName">Farm name.</param>
        /// <param name="siteId">Site Id.</param>
        /// <param name="logOnUserName">Log-on user name</param>
        /// <param name="logOnUserId">Log-on user id</param>
        /// <param name="logOnHostName">Log-on host name</param>
        /// <param name="logOnHostId">Log-on host id</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="authenticationMode">Database authentication mode.</param>
        /// <param name="userId">User Id.</param>
        /// <param name="password">Password.</param>
        /// <param name="connectText">Connection Text</param>
        /// <param name="ErrorMessage">Error message</param>
        LogResult ClearLog(
                string farmName,
                long siteId,
                string logOnUserName,
                string logOnUserId,
                string logOnHostName,
                string logOnHostId,
                LogDatabaseType databaseType,
                LogAuthenticationMode authenticationMode,
                string userId,
                string password,
                string connectText,
                ref string ErrorMessage
                );
        LogResult TestConnection(
            string farmName,
            LogDatabaseType databaseType,
            LogAuthenticationMode authenticationMode,
            string userId,
            string password,
            string connectText,
            ref string ErrorMessage
            );

        /// <summary>
        /// Creates a new log entry.
        /// </summary>
        /// <param name="logOnUserName">Log-on user name.</param>
        /// <param name="logOnUserId">Log-on user id.</param>
        /// <param name="logOnHostName">Log-on host name.</param>
        /// <param name="logOnHostId">Log-on host id.</param>
        /// <param name="result">Error code.</param>
        /// <returns>Log entry object.</returns>
        ILogEntry CreateLogEntry(
            string logOnUserName,
            string logOnUserId,
            string logOnHostName,
            string logOnHostId,
            out LogResult result
            );

        /// <summary>
        /// Inserts a log entry to database.
        /// </summary>
        /// <param name="logEntry">Log entry object.</param>
        /// <param name="logEntry_ID">Unique id of inserted log entry (out).</param>
        /// <param name="ErrorMessage">Error message</param>
        /// <returns>Error code.</returns>
        LogResult InsertLogEntry(ILogEntry logEntry,
            out long logEntry_ID, ref string ErrorMessage);

        /// <summary>
        /// Update the target object's id.
        /// </summary>
        /// <param name="logEntry">Log entry object.</param>
        /// <param name="logObject">Log object.</param>
        /// <param name="objectId">Target object id.</param>
        /// <param name="ErrorMessage">Error message</param>
        /// <returns>Error code.</returns>
        LogResult UpdateObjectId(
            ILogEntry logEntry,
            ILogObject logObject,
            string objectId,
            ref string ErrorMessage
            );

        /// <summary>
        /// Update the log entry's status in the database.
        /// </summary>
        /// <param name="logEntry">Log entry object.</param>
        /// <param name="logEntryStatus">Log entry status.</param>
        /// <param name="ErrorMessage">Error message</param>
        /// <returns>Error code.</returns>
        LogResult UpdateLogEntryStatus(
            ILogEntry logEntry,
            LogEntryStatus logEntryStatus,
            ref string ErrorMessage
            );

        /// <summary>
        /// Frees resources associated with the log entry.
        /// </summary>
        /// <param name="logEntry">Log entry object.</param>
        void DisposeLogEntry(ILogEntry logEntry);

        /// <summary>
        /// Retrieves log entry data.
        /// </summary>
        /// <param name="userId">Database user Id.</param>
        /// <param name="password">Database password.</param>
        /// <param name="logEntry_ID">Log entry id.</param>
        /// <param name="eventType">Log event type (out).</param>
        /// <param name="logDateTime">Log date and time (out).</param>
        /// <param name="logOnUserName">Log-on user name (out).</param>
        /// <param name="logOnUserId">Log-on user id (out).</param>
        /// <param name="logOnHostName">Log-on host name (out).</param>
        /// <param name="logOnHostId">Log-on host id (out).</param>
        /// <param name="hostName">Host name (out).</param>
        /// <param name="hostId">Host id (out).</param>
        /// <param name="status">Log entry status (out).</param>
        /// <param name="objectIds">Array of target object ids.</param>
        /// <returns>Error code.</returns>
        LogResult GetLogEntryData(
            string userId,
            string password,
            long logEntry_ID,
            out LogEventType eventType,
            out DateTime logDateTime,
            out string logOnUserName,
            out string logOnUserId,
            out string logOnHostName,
            out string logOnHostId,
            out string hostName,
            out string hostId,
            out LogEntryStatus status,
            out long[] objectIds
            );

        /// <summary>
        /// Retrieves the object data.
        /// </summary>
        /// <param name="userId">Database user Id.</param>
        /// <param name="password">Database password.</param>
        /// <param name="object_ID">Object id.</param>
        /// <param name="adminTaskType">Admin task type (out).</param>
        /// <param name="objectType">Object type (out).</param>
        /// <param name="objectName">Object name (out).</param>
        /// <param name="objectId">Object id (out).</param>
        /// <param name="propertyList">Property list (out).</param>
        /// <param name="adminTaskFormatResId">Admin task format resource id</param>
        /// <param name="referenceListIDs">Reference list ids.</param>
        /// <returns>Error code.</returns>
        LogResult GetObjectData(
            string userId,
            string password,
            long object_ID,
            out LogAdminTaskType adminTaskType,
            out long objectType,
            out string objectName,
            out string objectId,
            out string propertyList,
            out long adminTaskFormatResId,
            out long[] referenceListIDs
            );

        /// <summary>
        /// Retrieves reference list data.
        /// </summary>
        /// <param name="userId">Database user Id.</param>
        /// <param name="password">Database password.</param>
        /// <param name="referenceList_ID">Reference list id.</param>
        /// <param name="objectType">Target object type (out).</param>
        /// <param name="isSingleRef">
        /// Target object is single or multiple reference (out).
        /// </param>
        /// <param name="objectNamesOriginal">
        /// Original target object names. Referenced objects, separated by '\' (out).
        /// </param>
        /// <param name="objectIdsOriginal">
        /// Original target object ids. Referenced object ids, separated by '\' (out).
        /// </param>
        /// <param name="objectNamesAdded">
        /// Added target object names. Referenced objects, separated by '\' (out).
        /// </param>
        /// <param name="objectIdsAdded">
        /// Added target object ids. Referenced object ids, separated by '\' (out).
        /// </param>
        /// <param name="formatResId_Added">Added format resource id.</param>
        /// <param name="objectNamesRemoved">
        /// Removed target object names. Referenced objects, separated by '\' (out).
        /// </param>
        /// <param name="formatResId_Removed">Removed format resource id.</param>
        /// <returns>Error code.</returns>
        LogResult GetReferenceListData(
            string userId,
            string password,
            long referenceList_ID,
            out long objectType,
            out bool isSingleRef,
            out string objectNamesOriginal,
            out string objectIdsOriginal,
            out string objectNamesAdded,
            out string objectIdsAdded,
            out long formatResId_Added,
            out string objectNamesRemoved,
            out long formatResId_Removed
            );
    }
}
