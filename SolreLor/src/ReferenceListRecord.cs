using System.Data;

namespace SolreLor
{
    /// <summary>
    /// One change of an object's references. Callers give name and id lists separated by '\';
    /// the name lists are kept tab-separated and tab-enclosed in the table (TAB name TAB name
    /// TAB), the form in which the GetLogRefs procedure searches them for a whole name.
    /// </summary>
    internal class ReferenceListRecord
    {
        private long mySequenceID;
        private long myObjectType;
        private bool myIsSingleRef;
        private string myObjectNamesOriginal;
        private string myObjectIdsOriginal;
        private string myObjectNamesAdded;
        private string myObjectIdsAdded;
        private long myFormatResId_Added;
        private string myObjectNamesRemoved;
        private long myFormatResId_Removed;

        /// <summary>
        /// The lists are stored as given, still separated by '\'; they are converted to the table
        /// form only when InsertRow writes them.
        /// </summary>
        internal void Init(
            long sequenceID,
            long objectType,
            bool isSingleRef,
            string objectNamesOriginal,
            string objectIdsOriginal,
            string objectNamesAdded,
            string objectIdsAdded,
            long formatResId_Added,
            string objectNamesRemoved,
            long formatResId_Removed)
        {
            mySequenceID = sequenceID;
            myObjectType = objectType;
            myIsSingleRef = isSingleRef;
            myObjectNamesOriginal = objectNamesOriginal;
            myObjectIdsOriginal = objectIdsOriginal;
            myObjectNamesAdded = objectNamesAdded;
            myObjectIdsAdded = objectIdsAdded;
            myFormatResId_Added = formatResId_Added;
            myObjectNamesRemoved = objectNamesRemoved;
            myFormatResId_Removed = formatResId_Removed;
        }

        // "a\b" is kept as TAB a TAB b TAB; "" stays "".
        private static string ToTableNames(string names)
        {
            // names must not be null, since Length is read first. An empty list stays "" rather
            // than becoming a lone TAB pair.
            return names.Length == 0 ? "" : "\t" + names.Replace('\\', '\t') + "\t";
        }

        /// <summary>
        /// Trims every leading and trailing tab. TAB a TAB b TAB gives "a\b", and "" stays "".
        /// </summary>
        private static string FromTableNames(string names)
        {
            return names.Trim('\t').Replace('\t', '\\');
        }

        /// <summary>
        /// Writes the reference list under the given object.
        /// </summary>
        internal LogResult InsertRow(LogSourceObject logSource, long object_ID, long siteId)
        {
            TableAccessReferenceList referenceListAccess = logSource.ReferenceListAccess;

            DataRow row = referenceListAccess.NewRow();
            // The table's number columns are Integer, so each long is cast to int. In the default
            // unchecked context, a value beyond int range is stored wrapped.
            row[TableAccess.GetSiteIdColumnName()] = (int)siteId;
            row[referenceListAccess.GetParentIdColumnName()] = (int)object_ID;
            row["SequenceID"] = (int)mySequenceID;
            row["ObjectType"] = (int)myObjectType;
            // Stored as 0 or 1; ReadRowData reads any nonzero value as true.
            row["IsSingleRef"] = myIsSingleRef ? 1 : 0;
            row["ObjectNamesOriginal"] = ToTableNames(myObjectNamesOriginal);
            // Only the name lists are converted; the id lists stay '\'-separated in the table.
            row["ObjectIdsOriginal"] = myObjectIdsOriginal;
            row["ObjectNamesAdded"] = ToTableNames(myObjectNamesAdded);
            row["ObjectIdsAdded"] = myObjectIdsAdded;
            row["FormatResId_Added"] = (int)myFormatResId_Added;
            row["ObjectNamesRemoved"] = ToTableNames(myObjectNamesRemoved);
            row["FormatResId_Removed"] = (int)myFormatResId_Removed;

            long record_ID;
            return referenceListAccess.InsertRow(row, out record_ID);
        }

        /// <summary>
        /// Turns the table's tab-enclosed name lists back into '\' lists. SequenceID is not read
        /// here, and GetData does not return it.
        /// </summary>
        internal void ReadRowData(DataRow Row)
        {
            myObjectType = TableAccess.GetInt64(Row, "ObjectType");
            myIsSingleRef = TableAccess.GetInt64(Row, "IsSingleRef") != 0;
            myObjectNamesOriginal = FromTableNames(TableAccess.GetString(Row, "ObjectNamesOriginal"));
            myObjectIdsOriginal = TableAccess.GetString(Row, "ObjectIdsOriginal");
            myObjectNamesAdded = FromTableNames(TableAccess.GetString(Row, "ObjectNamesAdded"));
            myObjectIdsAdded = TableAccess.GetString(Row, "ObjectIdsAdded");
            myFormatResId_Added = TableAccess.GetInt64(Row, "FormatResId_Added");
            myObjectNamesRemoved = FromTableNames(TableAccess.GetString(Row, "ObjectNamesRemoved"));
            myFormatResId_Removed = TableAccess.GetInt64(Row, "FormatResId_Removed");
        }

        /// <summary>
        /// The name and id lists come back '\'-separated, the same form Init takes.
        /// </summary>
        internal void GetData(
            out long objectType,
            out bool isSingleRef,
            out string objectNamesOriginal,
            out string objectIdsOriginal,
            out string objectNamesAdded,
            out string objectIdsAdded,
            out long formatResId_Added,
            out string objectNamesRemoved,
            out long formatResId_Removed)
        {
            objectType = myObjectType;
            isSingleRef = myIsSingleRef;
            objectNamesOriginal = myObjectNamesOriginal;
            objectIdsOriginal = myObjectIdsOriginal;
            objectNamesAdded = myObjectNamesAdded;
            objectIdsAdded = myObjectIdsAdded;
            formatResId_Added = myFormatResId_Added;
            objectNamesRemoved = myObjectNamesRemoved;
            formatResId_Removed = myFormatResId_Removed;
        }
    }
}
