using System;
using System.Data;

namespace SolreLor
{
    /// <summary>
    /// Represents a table column stored on an Oracle server.
    /// </summary>
    internal class OracleTableColumn : TableColumn
    {
        /// <summary>
        /// Constructs a new Table Column.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="datatype">The data type of the column.</param>
        internal OracleTableColumn(string name, DbType datatype) : base(name, datatype) { }
        /// <summary>
        /// Constructs a new Table Column.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="datatype">The data type of the column.</param>
        /// <param name="datasize">The maximum size of the column type</param>
        internal OracleTableColumn(string name, DbType datatype, int datasize) : base(name, datatype, datasize) { }
        /// <summary>
        /// Constructs a new Table Column.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="datatype">The data type of the column.</param>
        /// <param name="isNullAllowed">true if the column allows NULL values, otherwise false.</param>
        internal OracleTableColumn(string name, DbType datatype, bool isNullAllowed) : base(name, datatype, isNullAllowed) { }
        /// <summary>
        /// Constructs a new Table Column.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <param name="datatype">The data type of the column.</param>
        /// <param name="isNullAllowed">true if the column allows NULL values, otherwise false.</param>
        /// <param name="specifier">Any additional specifier about the column.</param>
        internal OracleTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier) : base(name, datatype, isNullAllowed, specifier) { }
        /// <summary>
        /// Returns a localized string representation of the datatype of this column.
        /// </summary>
        /// <returns>A string representation of the datatype.</returns>
        internal override string GetDatatypeDefinition()
        {
            switch (myDatatype)
            {
                case DbType.BigInteger:
                    return "Decimal";
                case DbType.DateTime:
                    return "TIMESTAMP WITH TIME ZONE";
                case DbType.Integer:
                    return "Integer";
                case DbType.String:
                    // A size of 0 emits the bare type name; a size of 50 gives "nvarchar2(50)".
                    if (myDatasize == 0) return "nvarchar2";
                    else return "nvarchar2(" + myDatasize.ToString() + ")";
                case DbType.Text:
                    return "nclob";
                // Unmapped types return an empty string, leaving the column definition without a
                // datatype.
                default:
                    return "";
            }
        }
        /// <summary>
        /// Returns an empty string in Oracle.
        /// </summary>
        /// <returns></returns>
        internal override string GetIdentityDefinition()
        {
            // Always empty here, so this part adds only spacing to the column definition.
            return "";
        }
        /// <summary>
        /// Returns a localized string of this column if it is the Timestamp column.
        /// </summary>
        /// <returns></returns>
        internal override string GetTimestampDefinition()
        {
            // SYS_EXTRACT_UTC converts the server's SYSTIMESTAMP to UTC, so the default stores UTC
            // time rather than the server's local time.
            if (myIsTimestamp) return "DEFAULT SYS_EXTRACT_UTC(SYSTIMESTAMP)";
            return "";
        }
        /// <summary>
        /// Returns a complete string definition of the column, in datatype, identity, timestamp, null order.
        /// </summary>
        /// <returns>A string representation of the column.</returns>
        internal override string GetColumnDefinition()
        {
            // Parts are joined in datatype, identity, timestamp, null order because Oracle expects
            // DEFAULT before a NULL or NOT NULL clause. Empty parts leave extra spaces between
            // words; Trim only strips the ends, so "Id Integer  NOT NULL" keeps its inner double
            // space.
            string result = myName + " " + GetDatatypeDefinition() + " " + GetIdentityDefinition() + " " + GetTimestampDefinition() + " " + GetNullDefinition();
            result = result.Trim();
            return result;
        }
        /// <summary>
        /// Returns how the insert sql of this column should be represented.
        /// </summary>
        /// <returns>An Oracle-styled sql parameter.</returns>
        internal override string GetValueParameter()
        {
            // Oracle named parameters take a colon prefix; a column named Message gives
            // ":Message".
            return ":" + myName;
        }
    }
}
