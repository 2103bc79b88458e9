using System.Data;

namespace SolreLor
{
    /// <summary>
    /// The ReferenceList table: changes of an object's references to other objects.
    /// </summary>
    public class TableAccessReferenceList : TableAccess
    {
        internal override string GetTypeName()
        {
            return "ReferenceList";
        }

        /// <summary>
        /// The number columns are Integer, matching the int casts in ReferenceListRecord.InsertRow.
        /// Only the text lists allow null.
        /// </summary>
        protected override void AddTableColumns()
        {
            AddColumn(Connection.CreateTableColumn("SequenceID", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("ObjectType", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("IsSingleRef", DbType.Integer));
            // InsertRow writes "" for an empty name list, not null.
            AddColumn(Connection.CreateTableColumn("ObjectNamesOriginal", DbType.Text, true));
            AddColumn(Connection.CreateTableColumn("ObjectIdsOriginal", DbType.Text, true));
            AddColumn(Connection.CreateTableColumn("ObjectNamesAdded", DbType.Text, true));
            AddColumn(Connection.CreateTableColumn("ObjectIdsAdded", DbType.Text, true));
            AddColumn(Connection.CreateTableColumn("FormatResId_Added", DbType.Integer));
            AddColumn(Connection.CreateTableColumn("ObjectNamesRemoved", DbType.Text, true));
            AddColumn(Connection.CreateTableColumn("FormatResId_Removed", DbType.Integer));
        }

        /// <summary>
        /// Reads a reference list.
        /// </summary>
        internal LogResult Read(LogSourceObject logSource, long referenceList_ID, out ReferenceListRecord referenceList)
        {
            // Set first, so the out value is null on every result other than Success.
            referenceList = null;

            DataRow row;
            LogResult result = ReadRow(referenceList_ID, out row);
            // The result from ReadRow is passed on unchanged.
            if (result != LogResult.Success)
                return result;

            referenceList = new ReferenceListRecord();
            referenceList.ReadRowData(row);
            return LogResult.Success;
        }
    }
}
