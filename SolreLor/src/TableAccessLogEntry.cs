using System.Data;

namespace SolreLor
{
    /// <summary>
    /// The LogEntry table: one row per logged administration task (or log clearing).
    /// </summary>
    public class TableAccessLogEntry : TableAccess
    {
        internal override string GetTypeName()
        {
            return "LogEntry";
        }

        protected override void AddTableColumns()
        {
            AddColumn(Connection.CreateTableColumn("LogEvent", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("DateTime", DbType.DateTime, false, DatatypeSpecifier.DbTimestamp));
            AddColumn(Connection.CreateTableColumn("LogonUserName", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("LogonUserId", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("LogonHostName", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("LogonHostId", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("HostName", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("HostId", DbType.String, 1024));
            // The last column is written by every insert: the insert texts close their lists
            // after it.
            AddColumn(Connection.CreateTableColumn("Status", DbType.Integer));
        }

        /// <summary>
        /// Reads a log entry and the record ids of its objects.
        /// </summary>
        internal LogResult Read(LogSourceObject logSource, long logEntry_ID, out LogEntryRecord logEntry, out long[] objectIds)
        {
            logEntry = null;
            objectIds = null;

            DataRow row;
            LogResult result = ReadRow(logEntry_ID, out row);
            if (result != LogResult.Success)
                return result;

            logEntry = new LogEntryRecord();
            logEntry.ReadRowData(row);
            objectIds = logSource.ObjectAccess.ReadChildIds(logEntry_ID, GetInt64(row, GetSiteIdColumnName()));
            return LogResult.Success;
        }
    }
}
