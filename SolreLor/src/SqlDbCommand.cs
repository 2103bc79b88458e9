using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace SolreLor
{
    /// <summary>
    /// SQL Server command wrapper; the connection passed in must be a SqlConnection, since the
    /// constructor casts it.
    /// </summary>
    internal class SqlDbCommand : DatabaseCommand
    {
        internal SqlDbCommand(string CommandText, DbConnection Connection)
        {
            Command = new SqlCommand(CommandText, (SqlConnection)Connection);
        }

        /// <summary>
        /// Parameter name and source column are both the column's name.
        /// </summary>
        internal override DbParameter AddParameter(TableColumn column)
        {
            string Name = column.GetName();
            return this.AddParameter(Name, column.GetDatatype(), column.GetDatasize(), Name, false);
        }

        /// <summary>
        /// Program column types map to SQL Server types. Names get an "@" prefix, in command text
        /// and in procedure calls alike.
        /// </summary>
        internal override DbParameter AddParameter(string ParameterName, DbType Db_Type, int Size, string SourceColumn, bool isUsedForProcedureCall)
        {
            SqlDbType sqlType = SqlDbType.Int;
            switch (Db_Type)
            {
                case DbType.BigInteger: sqlType = SqlDbType.BigInt; break;
                case DbType.DateTime: sqlType = SqlDbType.DateTime; break;
                case DbType.String: sqlType = SqlDbType.NVarChar; break;
                case DbType.Text: sqlType = SqlDbType.NText; break;
            }
            if (SourceColumn.Length == 0)
                return ((SqlCommand)Command).Parameters.Add("@" + ParameterName, sqlType, Size);
            else
                return ((SqlCommand)Command).Parameters.Add("@" + ParameterName, sqlType, Size, SourceColumn);
        }
    }
}
