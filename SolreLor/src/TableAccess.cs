using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace SolreLor
{
    /// <summary>
    /// One log table: its name, its columns (built by the connection, so in the provider's
    /// dialect), creating it on first use, and writing and reading its rows. Every table starts
    /// with its record id (TypeName_RecordID, numbered by the database) and SiteId; a table with a
    /// parent (ParentTypeName) then holds the parent's record id.
    /// </summary>
    public abstract class TableAccess
    {
        private ArrayList myColumns = new ArrayList();
        private string myTableNamePrefix = "";
        private string myParentTypeName = "";
        private DatabaseConnection myConnection = null;
        private LogSourceObject myLogSource = null;

        internal LogSourceObject LogSource
        {
            get { return myLogSource; }
            set { myLogSource = value; }
        }

        internal DatabaseConnection Connection
        {
            get { return myConnection; }
            set { myConnection = value; }
        }

        internal string TableNamePrefix
        {
            get { return myTableNamePrefix; }
            set { myTableNamePrefix = value; }
        }

        /// <summary>
        /// The prefix of the farm's log tables and procedures: the table name prefix given to Init.
        /// </summary>
        internal string ObrotroLogPrefix
        {
            get { return myTableNamePrefix; }
        }

        /// <summary>
        /// Type name of the parent table, "" for the log entry table.
        /// </summary>
        internal string ParentTypeName
        {
            get { return myParentTypeName; }
            set { myParentTypeName = value; }
        }

        internal abstract string GetTypeName();

        /// <summary>
        /// Adds the columns that follow the record id, SiteId and parent id.
        /// </summary>
        protected abstract void AddTableColumns();

        internal static string GetSiteIdColumnName()
        {
            return "SiteId";
        }

        internal string GetIdentityColumnName()
        {
            return GetTypeName() + "_RecordID";
        }

        internal string GetParentIdColumnName()
        {
            return myParentTypeName + "_RecordID";
        }

        internal string GetTableName()
        {
            return ObrotroLogPrefix + GetTypeName();
        }

        /// <summary>
        /// The table name cut to 25 characters, so that the names built on it (_SEQ, _TRIG) stay
        /// within Oracle's 30-character identifiers.
        /// </summary>
        internal string GetShortTableName()
        {
            string tableName = GetTableName();
            return tableName.Length <= 25 ? tableName : tableName.Substring(0, 25);
        }

        /// <summary>
        /// The table name as the connection addresses it (schema-qualified where it must be).
        /// </summary>
        internal string GetDatabaseTableName()
        {
            return myConnection.GetDatabaseObjectName(GetTableName());
        }

        internal ArrayList GetColumns()
        {
            return myColumns;
        }

        internal TableColumn GetColumn(string name)
        {
            foreach (TableColumn column in myColumns)
            {
                if (column.GetName() == name)
                    return column;
            }
            return null;
        }

        internal void AddColumn(TableColumn column)
        {
            myColumns.Add(column);
        }

        internal LogResult AddColumnsToTableDefinition()
        {
            myColumns.Clear();
            AddColumn(myConnection.CreateTableColumn(GetIdentityColumnName(), DbType.Integer, false, DatatypeSpecifier.Identity));
            AddColumn(myConnection.CreateTableColumn(GetSiteIdColumnName(), DbType.Integer));
            if (myParentTypeName.Length > 0)
                AddColumn(myConnection.CreateTableColumn(GetParentIdColumnName(), DbType.Integer));
            AddTableColumns();
            return LogResult.Success;
        }

        internal void AddDataTableColumns(ref DataTable Table)
        {
            foreach (TableColumn column in myColumns)
            {
                Table.Columns.Add(column.GetName(), column.GetSystemDatatype());
            }
        }

        internal string GetCreateTableCommandText()
        {
            string commandText = "CREATE TABLE " + GetDatabaseTableName() + " (";
            for (int ix = 0; ix < myColumns.Count; ix++)
            {
                commandText += (ix == 0 ? "\n   " : ",\n   ") + ((TableColumn)myColumns[ix]).GetColumnDefinition();
            }
            return commandText + "\n)";
        }

        /// <summary>
        /// Creates the table, and what the connection adds to a new table, unless it exists.
        /// </summary>
        internal LogResult InitTableAccess(DatabaseConnection Connection, ref string ErrorMessage)
        {
            ErrorMessage = "";
            if (Connection.FindTable(this, ref ErrorMessage))
                return LogResult.Success;

            LogResult result = Connection.ExecuteNonQueryCommand(GetCreateTableCommandText(), LogResult.CreateTableFailed, ref ErrorMessage);
            if (result != LogResult.Success)
                return result;

            return Connection.OnTableCreated(this, ref ErrorMessage);
        }

        internal void Close()
        {
            myColumns.Clear();
            myConnection = null;
            myLogSource = null;
        }

        /// <summary>
        /// A new row of this table's columns, for a record to fill and InsertRow to write.
        /// </summary>
        internal DataRow NewRow()
        {
            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            AddDataTableColumns(ref table);
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Inserts the row in the current transaction and hands back the record id the database
        /// gave it. A failure's text goes to the log source's LastErrorMessage.
        /// </summary>
        internal LogResult InsertRow(DataRow Row, out long recordId)
        {
            recordId = 0;
            int numRowsAffected = 0;
            DbCommand insertCommand = null;
            DbDataAdapter dataAdapter = null;

            try
            {
                insertCommand = myConnection.GetInsertCommand(this);
                insertCommand.Transaction = myConnection.GetTransaction();
                insertCommand.Connection = myConnection.myDbConnection;

                dataAdapter = myConnection.CreateDataAdapter("SELECT * FROM " + GetDatabaseTableName(), HandleRowUpdated);
                dataAdapter.InsertCommand = insertCommand;

                numRowsAffected = dataAdapter.Update(new DataRow[] { Row });
            }
            catch (Exception e)
            {
                Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": InsertRow, " + e);
                if (myLogSource != null)
                    myLogSource.LastErrorMessage = e.Message;
                numRowsAffected = 0;
            }
            finally
            {
                if (insertCommand != null)
                    insertCommand.Dispose();
                if (dataAdapter != null)
                    dataAdapter.Dispose();
            }

            if (numRowsAffected != 1)
                return LogResult.InsertFailed;

            recordId = GetInt64(Row, GetIdentityColumnName());
            return LogResult.Success;
        }

        // Reads back the record id of the row just inserted, on the same connection and
        // transaction.
        private void HandleRowUpdated(object sender, RowUpdatedEventArgs e)
        {
            if (e.Status != UpdateStatus.Continue || e.StatementType != StatementType.Insert)
                return;

            DbCommand refreshCommand = myConnection.CreateCommand(myConnection.GetRefreshCommandString(GetShortTableName()));
            refreshCommand.Transaction = myConnection.GetTransaction();
            try
            {
                e.Row[GetIdentityColumnName()] = Convert.ToInt32(refreshCommand.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
            finally
            {
                refreshCommand.Dispose();
            }
        }

        private DataTable Select(string whereText, TableColumn[] columns, object[] values, string selectText)
        {
            DatabaseCommand command = myConnection.CreateDatabaseCommand(
                "SELECT " + selectText + " FROM " + GetDatabaseTableName() + " WHERE " + whereText);
            command.Transaction = myConnection.GetTransaction();
            for (int ix = 0; ix < columns.Length; ix++)
            {
                command.AddParameter(columns[ix]).Value = values[ix];
            }

            DataTable table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;
            try
            {
                using (DbDataReader reader = ((DbCommand)command).ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            finally
            {
                command.Dispose();
            }
            return table;
        }

        /// <summary>
        /// Reads the row with the given record id; ReadFailed when there is none.
        /// </summary>
        internal LogResult ReadRow(long recordId, out DataRow Row)
        {
            TableColumn idColumn = GetColumn(GetIdentityColumnName());
            DataTable table = Select(idColumn.GetName() + " = " + idColumn.GetValueParameter(),
                new TableColumn[] { idColumn }, new object[] { (int)recordId }, "*");

            Row = table.Rows.Count == 1 ? table.Rows[0] : null;
            return Row != null ? LogResult.Success : LogResult.ReadFailed;
        }

        /// <summary>
        /// The record ids of the rows that belong to the given parent row, in the order written.
        /// </summary>
        internal long[] ReadChildIds(long parentId, long siteId)
        {
            TableColumn parentColumn = GetColumn(GetParentIdColumnName());
            TableColumn siteColumn = GetColumn(GetSiteIdColumnName());
            DataTable table = Select(
                parentColumn.GetName() + " = " + parentColumn.GetValueParameter() + " AND " +
                siteColumn.GetName() + " = " + siteColumn.GetValueParameter() +
                " ORDER BY " + GetIdentityColumnName(),
                new TableColumn[] { parentColumn, siteColumn }, new object[] { (int)parentId, (int)siteId },
                GetIdentityColumnName());

            long[] ids = new long[table.Rows.Count];
            for (int ix = 0; ix < ids.Length; ix++)
            {
                ids[ix] = GetInt64(table.Rows[ix], GetIdentityColumnName());
            }
            return ids;
        }

        /// <summary>
        /// A call of one of the farm's log procedures (ObrotroLogPrefix + name) in the current
        /// transaction.
        /// </summary>
        internal DatabaseCommand CreateProcedureCommand(string procedureName)
        {
            DatabaseCommand command = myConnection.CreateDatabaseCommand(myConnection.GetDatabaseObjectName(ObrotroLogPrefix + procedureName));
            ((DbCommand)command).CommandType = CommandType.StoredProcedure;
            command.Transaction = myConnection.GetTransaction();
            return command;
        }

        internal static long GetInt64(DataRow Row, string columnName)
        {
            object value = Row[columnName];
            return value == DBNull.Value ? 0 : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        internal static string GetString(DataRow Row, string columnName)
        {
            object value = Row[columnName];
            return value == DBNull.Value ? "" : (string)value;
        }
    }
}
