using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace SolreLor
{
    /// <summary>
    /// One object of a log entry: the task done to it, its properties (an XML property list that
    /// must follow the log source's schema) and its reference lists.
    /// </summary>
    internal class ObjectRecord : ILogObject
    {
        private LogSourceObject myLogSource;
        private long myRecord_ID;
        private long mySiteId;
        private long mySequenceID;
        private LogAdminTaskType myAdminTaskType;
        private long myObjectType;
        private string myObjectName;
        private string myObjectId;
        /// <summary>
        /// An object whose property list is never set is written with an empty string, never null.
        /// </summary>
        private string myPropertyList = "";
        private long myAdminTaskFormatResId;
        private ArrayList myReferenceLists = new ArrayList();

        internal void Init(
            LogSourceObject logSource,
            long sequenceID,
            LogAdminTaskType adminTaskType,
            long objectType,
            string objectName,
            string objectId,
            long adminTaskFormatResId)
        {
            myLogSource = logSource;
            mySequenceID = sequenceID;
            myAdminTaskType = adminTaskType;
            myObjectType = objectType;
            myObjectName = objectName;
            myObjectId = objectId;
            myAdminTaskFormatResId = adminTaskFormatResId;
        }

        /// <summary>
        /// Keeps the property list when it is valid against the log source's schema; otherwise
        /// XmlValidationFailed, with the reason in the log source's LastErrorMessage.
        /// </summary>
        public LogResult SetPropertyList(string propertyList)
        {
            // An empty string is not refused here. The reader fails on it because there is no root
            // element, which gives XmlValidationFailed.
            if (propertyList == null)
                return LogResult.InvalidParameter;

            XmlSchema schema = myLogSource.GetSchema();
            // Without a schema every property list is refused, and LastErrorMessage is left
            // unchanged.
            if (schema == null)
                return LogResult.XmlValidationFailed;

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // With DTDs prohibited and no resolver, a property list cannot pull in external
            // entities or files.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            readerSettings.ValidationType = ValidationType.Schema;
            readerSettings.Schemas.Add(schema);
            // Elements the schema does not declare (a wrong root) are only warnings: refused too.
            readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // Throwing from the handler ends the read at the first error or warning and sends it
            // to the catch below. Without a handler, warnings would pass.
            readerSettings.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) { throw e.Exception; };

            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(propertyList), readerSettings))
                {
                    // Validation happens only as nodes are read, so the whole document must be
                    // read.
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (Exception e)
            {
                // Malformed XML lands here as well as schema errors, and both keep their message.
                myLogSource.LastErrorMessage = e.Message;
                return LogResult.XmlValidationFailed;
            }

            // The list is stored only after it passes validation, so a failing call leaves the
            // former list in place.
            myPropertyList = propertyList;
            return LogResult.Success;
        }

        public LogResult AddReferenceList(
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
            // All five strings are required, but empty strings are accepted.
            if (objectNamesOriginal == null || objectIdsOriginal == null || objectNamesAdded == null ||
                objectIdsAdded == null || objectNamesRemoved == null)
                return LogResult.InvalidParameter;

            ReferenceListRecord referenceList = new ReferenceListRecord();
            // Reference lists are numbered 1, 2, 3 in the order they were added.
            referenceList.Init(myReferenceLists.Count + 1, objectType, isSingleRef, objectNamesOriginal, objectIdsOriginal,
                objectNamesAdded, objectIdsAdded, formatResId_Added, objectNamesRemoved, formatResId_Removed);
            myReferenceLists.Add(referenceList);
            return LogResult.Success;
        }

        /// <summary>
        /// Writes the object under the given log entry, then its reference lists.
        /// </summary>
        internal LogResult InsertRow(long logEntry_ID, long siteId)
        {
            TableAccessObject objectAccess = myLogSource.ObjectAccess;
            // The site is kept because UpdateObjectId has to pass it to the procedure.
            mySiteId = siteId;

            DataRow row = objectAccess.NewRow();
            row[TableAccess.GetSiteIdColumnName()] = (int)siteId;
            row[objectAccess.GetParentIdColumnName()] = (int)logEntry_ID;
            row["SequenceID"] = (int)mySequenceID;
            row["AdminTaskType"] = (int)myAdminTaskType;
            row["ObjectType"] = (int)myObjectType;
            row["ObjectName"] = myObjectName;
            row["ObjectUid"] = myObjectId;
            row["PropertyList"] = myPropertyList;
            row["AdminTaskFormatResId"] = (int)myAdminTaskFormatResId;

            // The insert fills myRecord_ID, which the reference lists use as their parent and
            // UpdateObjectId uses to find the row.
            LogResult result = objectAccess.InsertRow(row, out myRecord_ID);

            foreach (ReferenceListRecord referenceList in myReferenceLists)
            {
                // The first failure, including the object's own insert, stops the remaining
                // reference lists.
                if (result != LogResult.Success)
                    break;
                result = referenceList.InsertRow(myLogSource, myRecord_ID, siteId);
            }
            return result;
        }

        /// <summary>
        /// Sets the written object's id through the UpdateObjUid procedure, which changes only an
        /// object whose log entry is still Unconfirmed.
        /// </summary>
        internal LogResult UpdateObjectId(string objectId, ref string ErrorMessage)
        {
            DatabaseCommand command = myLogSource.ObjectAccess.CreateProcedureCommand("UpdateObjUid");
            command.AddParameter("ObjectUid_Value", DbType.String, 1024, "", true).Value = objectId;
            command.AddParameter("Object_RecordID_Value", DbType.Integer, 0, "", true).Value = (int)myRecord_ID;
            command.AddParameter("SiteId_Value", DbType.Integer, 0, "", true).Value = (int)mySiteId;

            LogResult result = DatabaseConnection.ExecuteNonQueryCommand(command.Command, LogResult.UpdateFailed, ref ErrorMessage);
            command.Dispose();

            // The local id changes only when the procedure succeeded, so it matches the row.
            if (result == LogResult.Success)
                myObjectId = objectId;
            return result;
        }

        internal void ReadRowData(DataRow Row)
        {
            myAdminTaskType = (LogAdminTaskType)TableAccess.GetInt64(Row, "AdminTaskType");
            myObjectType = TableAccess.GetInt64(Row, "ObjectType");
            myObjectName = TableAccess.GetString(Row, "ObjectName");
            myObjectId = TableAccess.GetString(Row, "ObjectUid");
            myAdminTaskFormatResId = TableAccess.GetInt64(Row, "AdminTaskFormatResId");
        }

        internal void GetData(
            out LogAdminTaskType adminTaskType,
            out long objectType,
            out string objectName,
            out string objectId,
            out long adminTaskFormatResId)
        {
            adminTaskType = myAdminTaskType;
            objectType = myObjectType;
            objectName = myObjectName;
            objectId = myObjectId;
            adminTaskFormatResId = myAdminTaskFormatResId;
        }

        internal void Dispose()
        {
            // After Dispose the log source is gone, so the object must not be written or updated
            // again.
            myReferenceLists.Clear();
            myLogSource = null;
        }
    }
}
