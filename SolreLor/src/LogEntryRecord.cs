using System;
using System.Collections;
using System.Data;

namespace SolreLor
{
    /// <summary>
    /// One log entry: who did a task from where, the objects it worked on, and its status. It
    /// is written with InsertRow, its status later set with UpdateStatus.
    /// </summary>
    internal class LogEntryRecord : ILogEntry
    {
        private LogSourceObject myLogSource;
        private long myRecord_ID;
        private long mySiteId;
        private LogEventType myEventType;
        private DateTime myDateTime;
        private string myLogOnUserName;
        private string myLogOnUserId;
        private string myLogOnHostName;
        private string myLogOnHostId;
        private string myHostName;
        private string myHostId;
        private LogEntryStatus myStatus;
        private ArrayList myObjects = new ArrayList();

        internal long Record_ID
        {
            get { return myRecord_ID; }
        }

        /// <summary>
        /// A new entry, written by this machine for the configured site.
        /// </summary>
        internal void Init(
            LogSourceObject logSource,
            LogEventType eventType,
            string logOnUserName,
            string logOnUserId,
            string logOnHostName,
            string logOnHostId)
        {
            myLogSource = logSource;
            myEventType = eventType;
            myLogOnUserName = logOnUserName;
            myLogOnUserId = logOnUserId;
            myLogOnHostName = logOnHostName;
            myLogOnHostId = logOnHostId;
            // Host and site always come from the configuration, not from the caller.
            myHostName = LogDatabaseConfiguration.HostName;
            myHostId = LogDatabaseConfiguration.HostId;
            mySiteId = LogDatabaseConfiguration.SiteId;
        }

        public ILogObject CreateLogObject(
            LogAdminTaskType adminTaskType,
            long objectType,
            string objectName,
            string objectId,
            long adminTaskFormatResId,
            out LogResult result)
        {
            // A null name or id adds nothing and returns InvalidParameter. Empty strings are
            // accepted.
            if (objectName == null || objectId == null)
            {
                result = LogResult.InvalidParameter;
                return null;
            }

            ObjectRecord logObject = new ObjectRecord();
            // Sequence numbers are 1-based positions in creation order, so the third object gets
            // 3.
            logObject.Init(myLogSource, myObjects.Count + 1, adminTaskType, objectType, objectName, objectId, adminTaskFormatResId);
            myObjects.Add(logObject);

            result = LogResult.Success;
            return logObject;
        }

        internal void UpdateRowData(ref DataRow Row, string siteIdColumnName)
        {
            Row[siteIdColumnName] = (int)mySiteId;
            Row["LogEvent"] = (int)myEventType;
            Row["LogonUserName"] = myLogOnUserName;
            Row["LogonUserId"] = myLogOnUserId;
            Row["LogonHostName"] = myLogOnHostName;
            Row["LogonHostId"] = myLogOnHostId;
            Row["HostName"] = myHostName;
            Row["HostId"] = myHostId;
            Row["Status"] = (int)myStatus;
        }

        internal void ReadRowData(DataRow Row)
        {
            myEventType = (LogEventType)TableAccess.GetInt64(Row, "LogEvent");
            // UpdateRowData never writes DateTime, so a read row is the only source of this value.
            // A null column gives DateTime.MinValue.
            myDateTime = Row["DateTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)Row["DateTime"];
            myLogOnUserName = TableAccess.GetString(Row, "LogonUserName");
            myLogOnUserId = TableAccess.GetString(Row, "LogonUserId");
            myLogOnHostName = TableAccess.GetString(Row, "LogonHostName");
            myLogOnHostId = TableAccess.GetString(Row, "LogonHostId");
            myHostName = TableAccess.GetString(Row, "HostName");
            myHostId = TableAccess.GetString(Row, "HostId");
            myStatus = (LogEntryStatus)TableAccess.GetInt64(Row, "Status");
        }

        /// <summary>
        /// Writes the entry with the given status, then its objects and their reference lists,
        /// in the caller's transaction. The first failure stops it.
        /// </summary>
        internal LogResult InsertRow(LogEntryStatus status)
        {
            // This is set before UpdateRowData, which writes myStatus into the row.
            myStatus = status;

            DataRow row = myLogSource.LogEntryAccess.NewRow();
            UpdateRowData(ref row, TableAccess.GetSiteIdColumnName());

            // The insert fills myRecord_ID, and every object below needs it as its parent id.
            LogResult result = myLogSource.LogEntryAccess.InsertRow(row, out myRecord_ID);

            foreach (ObjectRecord logObject in myObjects)
            {
                // A failed entry insert stops every object insert. With no objects, the entry's
                // own result is returned.
                if (result != LogResult.Success)
                    break;
                result = logObject.InsertRow(myRecord_ID, mySiteId);
            }
            return result;
        }

        /// <summary>
        /// Sets the status of the written entry through the UpdateStatus procedure, which changes
        /// only an entry that is still Unconfirmed.
        /// </summary>
        internal LogResult UpdateStatus(LogEntryStatus status, ref string ErrorMessage)
        {
            DatabaseCommand command = myLogSource.LogEntryAccess.CreateProcedureCommand("UpdateStatus");
            command.AddParameter("Status_Value", DbType.Integer, 0, "", true).Value = (int)status;
            command.AddParameter("LogEntry_RecordID_Value", DbType.Integer, 0, "", true).Value = (int)myRecord_ID;
            command.AddParameter("SiteId_Value", DbType.Integer, 0, "", true).Value = (int)mySiteId;

            LogResult result = DatabaseConnection.ExecuteNonQueryCommand(command.Command, LogResult.UpdateFailed, ref ErrorMessage);
            command.Dispose();

            // The local status follows the database only when the procedure succeeded.
            if (result == LogResult.Success)
                myStatus = status;
            return result;
        }

        internal void GetData(
            out LogEventType eventType,
            out DateTime logDateTime,
            out string logOnUserName,
            out string logOnUserId,
            out string logOnHostName,
            out string logOnHostId,
            out string hostName,
            out string hostId,
            out LogEntryStatus status)
        {
            eventType = myEventType;
            logDateTime = myDateTime;
            logOnUserName = myLogOnUserName;
            logOnUserId = myLogOnUserId;
            logOnHostName = myLogOnHostName;
            logOnHostId = myLogOnHostId;
            hostName = myHostName;
            hostId = myHostId;
            status = myStatus;
        }

        /// <summary>
        /// After Dispose the log source is gone, so the record must not be written or updated
        /// again.
        /// </summary>
        internal void Dispose()
        {
            foreach (ObjectRecord logObject in myObjects)
            {
                logObject.Dispose();
            }
            myObjects.Clear();
            myLogSource = null;
        }
    }
}
