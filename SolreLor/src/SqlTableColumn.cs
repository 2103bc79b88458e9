using System;

namespace SolreLor
{
    /// <summary>
    /// A column for SQL Server connections; its only change from TableColumn is the named value
    /// parameter.
    /// </summary>
    internal class SqlTableColumn : TableColumn
    {
        internal SqlTableColumn(string name, DbType datatype)
            : base(name, datatype)
        { }

        internal SqlTableColumn(string name, DbType datatype, int datasize)
            : base(name, datatype, datasize)
        { }

        internal SqlTableColumn(string name, DbType datatype, bool isNullAllowed)
            : base(name, datatype, isNullAllowed)
        { }

        internal SqlTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
            : base(name, datatype, isNullAllowed, specifier)
        { }

        internal override String GetValueParameter()
        {
            // SQL Server binds parameters by name; a column named SiteId gives "@SiteId".
            return "@" + myName;
        }
    }
}
