/*
 * Describes a table column whose constructors pass their arguments unchanged to TableColumn, and
 * which writes its value parameter as a positional placeholder.
 */
using System;
using System.Data;

namespace SolreLor
{
    internal class OleDbTableColumn : TableColumn
    {
        internal OleDbTableColumn(string name, DbType datatype)
            : base(name, datatype)
        { }

        internal OleDbTableColumn(string name, DbType datatype, int datasize)
            : base(name, datatype, datasize)
        { }

        internal OleDbTableColumn(string name, DbType datatype, bool isNullAllowed)
            : base(name, datatype, isNullAllowed)
        { }

        internal OleDbTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
            : base(name, datatype, isNullAllowed, specifier)
        {}


        #region Methods for DataColumn

        internal override String GetValueParameter()
        {
            // A bare question mark has no name, so OLE DB matches each bound value to it by its
            // position among the command's placeholders.
            return "?";
        }

        #endregion

    }
}
