/*
 * Wraps an OLE DB command behind the shared DatabaseCommand base. The constructor builds an
 * OleDbCommand on the given connection. Parameters come either from a TableColumn or from an
 * explicit name, type and size; the type is translated to an OleDbType and the name gets an "@"
 * prefix.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Data;
using System.Data.Common;

namespace SolreLor
{
    internal class OleDatabaseCommand : DatabaseCommand
    {
        internal OleDatabaseCommand(string CommandText,System.Data.Common.DbConnection Connection)
		{
			// The connection must be an OleDbConnection, or this cast throws InvalidCastException.
			Command=new OleDbCommand( CommandText, (OleDbConnection)Connection );
		}

        internal override DbParameter AddParameter(TableColumn column)
        {
            string Name = column.GetName();
            DbType pType = column.GetDatatype();
            int Size = column.GetDatasize();
            // The column name also serves as the source column, binding the parameter to that
            // column.
            return this.AddParameter(Name, pType, Size, Name, false);
        }
        internal override DbParameter AddParameter(string ParameterName, DbType Db_Type, int Size, string SourceColumn,bool isUsedForProcedureCall)
        {
            // Integer is the fallback for any type the switch does not list.
            OleDbType OleType = OleDbType.Integer;
            switch (Db_Type)
            {
                case DbType.Integer:
                    OleType = OleDbType.Integer;
                    break;
                case DbType.BigInteger:
                    OleType = OleDbType.BigInt;
                    break;
                case DbType.DateTime:
                    OleType = OleDbType.DBTimeStamp;
                    break;
                // String and Text both become LongVarWChar.
                case DbType.String:
                    OleType = OleDbType.LongVarWChar;
                    break;
                case DbType.Text:
                    OleType = OleDbType.LongVarWChar;
                    break;                
            }
            // An empty source column adds the parameter unbound; a null one would throw here.
            if (SourceColumn.Length == 0)
                return ((OleDbCommand)Command).Parameters.Add("@" + ParameterName, OleType, Size);
            else
                return ((OleDbCommand)Command).Parameters.Add("@" + ParameterName, OleType, Size, SourceColumn);
        }

    }
}
