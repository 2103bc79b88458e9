/*
 * Builds Oracle commands and their bind parameters. The constructor wraps the text in an
 * OracleCommand, casting the connection to OracleConnection, so a connection of another type
 * throws there. A TableColumn supplies name, type and size, with its name doubling as the source
 * column, and goes through the five-argument overload, which maps the SolreLor type to an
 * OracleType and appends the parameter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;

namespace SolreLor
{
    internal class OracleDbCommand : DatabaseCommand
    {
        internal OracleDbCommand(String CommandText, DbConnection Connection)
        {
            Command = new OracleCommand(CommandText, (OracleConnection) Connection);
        }

        internal override DbParameter AddParameter(TableColumn column)
        {
            String parameterName = column.GetName();
            SolreLor.DbType dbtype = column.GetDatatype();
            int size = column.GetDatasize();
            return AddParameter(parameterName, dbtype, size, parameterName, false);
        }
 
        internal override DbParameter AddParameter(String ParameterName, SolreLor.DbType Db_Type, int Size, String SourceColumn, bool isUsedForProcedureCall)
        {
            // Any SolreLor.DbType not listed in the switch keeps this Int32 default rather than
            // failing.
            OracleType oracleColumnType = OracleType.Int32;            
      
            switch (Db_Type)
            {
                case (DbType.Integer): oracleColumnType = OracleType.Int32; break;
                case (DbType.BigInteger): oracleColumnType = OracleType.Number; break;
                case (DbType.DateTime): oracleColumnType = OracleType.DateTime; break;
                case (DbType.String): oracleColumnType = OracleType.NVarChar; break;
                case (DbType.Text): oracleColumnType = OracleType.NClob; break;
            }

            OracleParameter parameter = null;

            // SQL text binds by ":name", so the colon is prefixed unless the parameter is for a
            // procedure call, where the name is kept as given.
            if (!isUsedForProcedureCall)
                ParameterName = ":" + ParameterName;

            // SourceColumn must not be null, since its Length is read; an empty one leaves the
            // parameter unmapped to any source column.
            if (SourceColumn.Length == 0)
            {
                parameter = new OracleParameter(ParameterName, oracleColumnType, Size);
            }
            else
            {
                parameter = new OracleParameter(ParameterName, oracleColumnType, Size, SourceColumn);
            }

            // Inserting at Count appends, so parameters stay in the order they were added.
            Command.Parameters.Insert(Command.Parameters.Count, parameter);                           
            return parameter;                                    
        }
    }
}
