/*
 * Declares the Object table's columns and reads one object row. The columns follow the record id,
 * SiteId and parent id that TableAccess adds. Read fetches the row by record id, then asks the
 * reference list table for the ids of its child rows.
 */
using System.Data;

namespace SolreLor
{
    /// <summary>
    /// The Object table: the objects a log entry's task worked on, each with its property list.
    /// </summary>
    public class TableAccessObject : TableAccess
    {
        internal override string GetTypeName()
        {
            return "Object";
        }

        protected override void AddTableColumns()
        {
            AddColumn(Connection.CreateTableColumn("SequenceID", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("AdminTaskType", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("ObjectType", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("ObjectName", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("ObjectUid", DbType.String, 1024));
            AddColumn(Connection.CreateTableColumn("PropertyList", DbType.Text, true));
            // This plain integer column is the last one, so every insert writes it and the
            // generated INSERT closes its column and value lists after it.
            AddColumn(Connection.CreateTableColumn("AdminTaskFormatResId", DbType.Integer));
        }

        /// <summary>
        /// Reads an object, its property list and the record ids of its reference lists.
        /// </summary>
        internal LogResult Read(LogSourceObject logSource, long object_ID, out ObjectRecord logObject, out string propertyList, out long[] referenceListIDs)
        {
            // The outputs are set first, so a failed read returns null records and an empty
            // property list.
            logObject = null;
            propertyList = "";
            referenceListIDs = null;

            DataRow row;
            LogResult result = ReadRow(object_ID, out row);
            if (result != LogResult.Success)
                return result;

            logObject = new ObjectRecord();
            logObject.ReadRowData(row);
            propertyList = GetString(row, "PropertyList");
            // The object's own SiteId is passed as a filter, so only reference lists from that
            // site come back, ordered by record id.
            referenceListIDs = logSource.ReferenceListAccess.ReadChildIds(object_ID, GetInt64(row, GetSiteIdColumnName()));
            return LogResult.Success;
        }
    }
}
