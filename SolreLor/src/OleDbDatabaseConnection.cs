/*
 * Implements the connection contract for OLE DB. Connections, adapters and commands are created as
 * OleDb objects bound to whatever connection the base class currently holds, through the implicit
 * conversion to OleDbConnection. GetInsertCommand builds the parameterized INSERT for a table's
 * columns. The remaining overrides are minimal: lookups report not found, procedure bodies are
 * empty strings, and the lifecycle hooks return Success without touching the database.
 */
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Collections;

using SolreLor;

namespace SolreLor
{
    internal class OleDbDatabaseConnection : DatabaseConnection
    {
        internal OleDbDatabaseConnection() : base() { }

        /// <summary>
        /// Casts the held connection; the adapters and commands below pass this, so they bind to
        /// the connection object present at creation time, which is null before Open.
        /// </summary>
        public static implicit operator OleDbConnection(OleDbDatabaseConnection DatabaseConnection)
        {
            return (OleDbConnection)DatabaseConnection.myDbConnection;
        }

        // overrides
        internal override System.Data.Common.DbConnection CreateDbConnection(string ConnectionString)
        {
            return new OleDbConnection(ConnectionString);
        }
        internal override System.Data.Common.DbDataAdapter CreateDataAdapter(string CommandText, DatabaseConnection.RowUpdatedEventHandler HandleRowUpdated)
        {
            OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(CommandText, this);
            if (HandleRowUpdated != null)
                oleDbDataAdapter.RowUpdated += new System.Data.OleDb.OleDbRowUpdatedEventHandler(HandleRowUpdated.Invoke);

            return oleDbDataAdapter;
        }
        internal override System.Data.Common.DbDataAdapter CreateDataAdapter(string CommandText)
        {
            return new OleDbDataAdapter(CommandText, this);
        }
        internal override System.Data.Common.DbCommand CreateCommand(string CommandText)
        {
            return new OleDbCommand(CommandText, this);
        }
        internal override DatabaseCommand CreateDatabaseCommand(string CommandText)
        {
            return new OleDatabaseCommand(CommandText, (OleDbConnection)this);
        }

        /// <summary>
        /// Identity and timestamp columns are left out because the database fills them. For columns
        /// Id (identity), Name, Created (timestamp) and Text, the first loop yields " (Name,Text)"
        /// and " VALUES (a,b)", where a and b are those columns' GetValueParameter texts.
        /// </summary>
        internal override System.Data.Common.DbCommand GetInsertCommand(TableAccess tableAccess)
        {
            ArrayList columns = tableAccess.GetColumns();
            string insertCommand = "INSERT INTO " + tableAccess.GetTableName();

            string columnText = " (";  // columns
            string valueText = " VALUES (";  // parameters

            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn column = (TableColumn)columns[i];
                if (column.IsIdentity() == false && column.IsDbTimestamp() == false)
                {
                    if (i == columns.Count - 1)
                    {
                        columnText = columnText + column.GetName() + ")";
                        valueText = valueText + column.GetValueParameter() + ")";
                    }
                    else
                    {
                        columnText = columnText + column.GetName() + ",";
                        valueText = valueText + column.GetValueParameter() + ",";
                    }
                }
            }

            insertCommand = insertCommand + columnText + valueText;
            DatabaseCommand databaseCommand = CreateDatabaseCommand(insertCommand);

            // OleDbCommand binds parameters by position, so this loop must use the same filter and
            // order as the text built above.
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn column = (TableColumn)columns[i];
                if (column.IsIdentity() == false && column.IsDbTimestamp() == false)
                {
                    databaseCommand.AddParameter(column);
                }
            }
            // Returned through DatabaseCommand's implicit conversion to DbCommand.
            return databaseCommand;
        }

        internal override string GetProcedureCodeFor_UpdateObjUid(string ObrotroLogPrefix) { return ""; }

        internal override string GetProcedureCodeFor_UpdateStatus(string ObrotroLogPrefix) { return ""; }

        internal override string GetProcedureCodeFor_GetLogEntries(string ObrotroLogPrefix) { return ""; }

        internal override string GetProcedureCodeFor_GetLogObjects(string ObrotroLogPrefix) { return ""; }

        internal override string GetProcedureCodeFor_GetLogRefs(string ObrotroLogPrefix) { return ""; }

        internal override string GetProcedureCodeFor_GetRefsByKeys(string ObrotroLogPrefix) { return ""; }
        internal override string GetProcedureCodeFor_GetCounts(string ObrotroLogPrefix) { return ""; }

        /// <summary>
        /// Always reports not found, with no error text; FindTable below does the same for tables.
        /// </summary>
        internal override bool FindStoredProcedure(string procedureName, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return false;
        }

        internal override bool FindTable(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return false;
        }

        internal override void OnConnectionClosed() { }

        internal override LogResult OnClearLog(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return LogResult.Success;
        }

        internal override LogResult OnTestConnection(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return LogResult.Success;
        }

        internal override LogResult OnInitializeFirstTable(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return LogResult.Success;
        }

        internal override string GetRefreshCommandString(string shortTableName)
        {
            // Reads the last identity value generated on this connection; shortTableName is not
            // used.
            return "SELECT @@IDENTITY";
        }

        internal override LogResult OnTableCreated(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            return LogResult.Success;
        }

        internal override TableColumn CreateTableColumn(string name, DbType datatype)
        {
            return new OleDbTableColumn(name, datatype);
        }
        internal override TableColumn CreateTableColumn(string name, DbType datatype, int datasize)
        {
            return new OleDbTableColumn(name, datatype, datasize);
        }
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed)
        {
            return new OleDbTableColumn(name, datatype, isNullAllowed);
        }
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
        {
            return new OleDbTableColumn(name, datatype, isNullAllowed, specifier);
        }
        //OleDbDatabaseConnection
    }
}
