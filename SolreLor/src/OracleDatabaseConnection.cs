/*
 * Supplies the Oracle side of the log database layer: connections, adapters, commands, INSERT
 * text, and PL/SQL bodies for the log update, query and count procedures. Each query body comes in
 * a string-date V1 or a timestamp V2 form, picked by IsPSEAndIMAFixAvailable.
 * VerifyDatabaseAndFarm checks the server version, then ReadSchemaName calls each visible
 * GetFarmData procedure to find the schema whose farm name matches the configuration. That schema
 * and an owner flag are cached, and GetObjectNameWithSchemaName reads them to qualify table and
 * sequence names. OnInitializeFirstTable creates GetFarmData and the cursor package,
 * OnTableCreated adds a sequence and trigger per table, and OnConnectionClosed resets the cache.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;

namespace SolreLor
{
    /// <summary>
    /// Specializes DatabaseConnection for System.Data.OracleClient. Each instance holds
    /// per-connection state: the schema, the owner flag and the server version. That state starts
    /// empty, is filled by VerifyDatabaseAndFarm and is cleared by OnConnectionClosed, so one
    /// instance can be reused across successive connections.
    /// </summary>
    internal class OracleDatabaseConnection : DatabaseConnection
    {
        /// <summary>
        /// Owner schema of the farm's GetFarmData procedure. Empty means not yet resolved:
        /// ReadSchemaName treats empty as a cache miss, and GetObjectNameWithSchemaName leaves
        /// names unqualified while it is empty. FindObject uses it as the owner to search.
        /// </summary>
        string mySchemaName;
        /// <summary>
        /// True when mySchemaName equals the configured user id, ignoring case. While true, names
        /// stay unqualified even though a schema is known. OnInitializeFirstTable also sets it
        /// directly before and after creating GetFarmData.
        /// </summary>
        bool myIsOwner;
        /// <summary>
        /// Holds the last result of GetServerVersion. VerifyDatabaseAndFarm overwrites it on every
        /// call and stops with DatabaseNotSupported while it is ServerNotSupported.
        /// </summary>
        OracleServerVersion myOracleServerVersion;

        /// <summary>
        /// Starts in the same state that OnConnectionClosed restores: no schema, not the owner, and
        /// an unknown version, which counts as unsupported until checked.
        /// </summary>
        internal OracleDatabaseConnection()
        {
            mySchemaName = "";
            myIsOwner = false;
            myOracleServerVersion = OracleServerVersion.ServerNotSupported;
        }

        /// <summary>
        /// Returns a new, unopened OracleConnection for the given connection string. The implicit
        /// conversion below depends on the stored connection being this concrete type.
        /// </summary>
        internal override DbConnection CreateDbConnection(String ConnectionString)
        {
            return new OracleConnection(ConnectionString);
        }

        /// <summary>
        /// This cast assumes the underlying connection was created by CreateDbConnection, which is
        /// what makes it an OracleConnection.
        /// </summary>
        public static implicit operator OracleConnection(OracleDatabaseConnection DatabaseConnection)
        {
            // The explicit cast throws InvalidCastException if myDbConnection holds another
            // provider's connection, and yields null if the field is null.
            return (OracleConnection)DatabaseConnection.myDbConnection;
        }

        internal override DbDataAdapter CreateDataAdapter(string CommandText, RowUpdatedEventHandler HandleRowUpdated)
        {
            // Passing this goes through the implicit operator, so the adapter is bound to the
            // wrapped OracleConnection. CommandText becomes the adapter's select text.
            OracleDataAdapter dataAdapter = new OracleDataAdapter(CommandText, this);

            // RowUpdatedEventHandler has been overridden for OracleDataAdapter
            if (HandleRowUpdated != null)
            {
                // OracleDataAdapter raises its own RowUpdated event type, so the generic handler
                // is attached through its Invoke method.
                dataAdapter.RowUpdated += new OracleRowUpdatedEventHandler(HandleRowUpdated.Invoke);
            }
            // The handler is subscribed before the adapter is returned, so it is already attached
            // when the caller first runs an update through the adapter.
            return dataAdapter;
        }
        /// <summary>
        /// Same as the overload above, but no RowUpdated handler is attached.
        /// </summary>
        internal override DbDataAdapter CreateDataAdapter(string CommandText)
        {
            return new OracleDataAdapter(CommandText, this);
        }

        /// <summary>
        /// Creates an OracleCommand on this connection with no transaction assigned. FindObject,
        /// GetServerVersion and GetOwnerName each set Transaction themselves before executing.
        /// </summary>
        internal override DbCommand CreateCommand(string CommandText)
        {
            return new OracleCommand(CommandText, this);
        }

        /// <summary>
        /// Wraps the text in an OracleDbCommand, the DatabaseCommand type that GetInsertCommand
        /// adds per-column parameters to.
        /// </summary>
        internal override DatabaseCommand CreateDatabaseCommand(string CommandText)
        {
            // The explicit cast is served by the implicit operator above, which unwraps
            // myDbConnection.
            return new OracleDbCommand(CommandText, (OracleConnection)this);
        }

        /// <summary>
        /// Timestamp columns are skipped in both loops, so the column list, the value placeholders
        /// and the parameters added below stay in the same order and count.
        /// </summary>
        internal override DbCommand GetInsertCommand(TableAccess tableAccess)
        {
            // The same list is walked twice below, so its order fixes both the column list in the
            // SQL text and the order of the parameters added afterwards.
            ArrayList tableColumns = tableAccess.GetColumns();

            // The statement is built from three separate strings joined at the end: the head with
            // the table name, the parenthesized column names, and the VALUES list.
            String commandText = "INSERT INTO ";
            String columns = " (";
            String values = " VALUES (";

            // The table name is schema-qualified when the connecting user does not own the farm's
            // schema.
            commandText += GetObjectNameWithSchemaName(tableAccess.GetTableName());

            // Worked example: for non-timestamp columns SiteId and Status on table X_LogEntry with
            // no schema prefix, the loop yields " (SiteId,Status)" and " VALUES (a,b)". Here a and
            // b are the columns' GetValueParameter text, giving "INSERT INTO X_LogEntry
            // (SiteId,Status) VALUES (a,b)".
            for (int iColumn = 0; iColumn < tableColumns.Count; iColumn++)
            {
                TableColumn column = (TableColumn)tableColumns[iColumn];

                // Timestamp columns are left out of the statement, so this insert supplies no
                // value for them.
                if (!column.IsDbTimestamp())
                {
                    // The closing parenthesis is added while handling the list's final index;
                    // every earlier entry gets a trailing comma instead.
                    if (iColumn == (tableColumns.Count - 1))
                    {
                        columns = columns + column.GetName() + ")";
                        values = values + column.GetValueParameter() + ")";
                    }
                    else
                    {
                        columns = columns + column.GetName() + ",";
                        values = values + column.GetValueParameter() + ",";
                    }
                }
            }

            // The head, column list and VALUES list are joined in that order into the finished
            // statement text.
            commandText = commandText + columns + values;

            // Parameters are added in column order, matching the placeholders in the VALUES list.
            DatabaseCommand insertCommand = this.CreateDatabaseCommand(commandText);
            // This pass must skip exactly the same columns as the first pass. If the two filters
            // drifted apart, the number of parameters would stop matching the number of
            // placeholders.
            for (int iColumn = 0; iColumn < tableColumns.Count; iColumn++)
            {
                TableColumn tableColumn = (TableColumn)tableColumns[iColumn];
                if (!tableColumn.IsDbTimestamp())
                {
                    // Each non-timestamp column contributes one parameter, in list order, and the
                    // whole TableColumn is handed over.
                    insertCommand.AddParameter(tableColumn);
                }
            }

            // The DatabaseCommand is returned through its DbCommand type. Its connection is this
            // object's OracleConnection, and no transaction has been assigned at this point.
            return insertCommand;
        }


        /// <summary>
        /// The returned text begins at the parameter list; the caller supplies the procedure
        /// header. The new ObjectUid is applied only to the object row whose log entry still has
        /// Status 1, matched on both record id and site id.
        /// </summary>
        internal override String GetProcedureCodeFor_UpdateObjUid(String ObrotroLogPrefix)
        {
            // The prefix is pasted directly in front of each table name, so the prefix X_ makes
            // the statement update X_Object and read X_LogEntry.
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            String procedureCode;

            // The subquery joins each object row to its log entry on both LogEntry_RecordID and
            // SiteId and keeps it only while that entry has Status 1. The outer UPDATE then
            // selects rows by ObjectUid, so any Object row whose current ObjectUid equals one the
            // subquery returned receives ObjectUid_Value.
            procedureCode = "(  \n" +
                           "   ObjectUid_Value IN NVARCHAR2,  \n" +
                           "   Object_RecordID_Value IN INTEGER,  \n" +
                           "   SiteId_Value IN INTEGER  \n" +
                           ")  \n" +
                           "as  \n" +
                           "begin  \n" +
                           "UPDATE " + pkg_ObrotroLogDb + "Object SET ObjectUid=ObjectUid_Value  \n" +
                           "WHERE ObjectUid IN (SELECT ObjectUid FROM " + pkg_ObrotroLogDb + "Object, " + pkg_ObrotroLogDb + "LogEntry \n" +
                           "       WHERE (" + pkg_ObrotroLogDb + "Object.Object_RecordID = Object_RecordID_Value) \n" +
                           "         AND (" + pkg_ObrotroLogDb + "Object.SiteId = SiteId_Value) \n" +
                           "         AND (" + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " + pkg_ObrotroLogDb + "Object.LogEntry_RecordID)\n" +
                           "         AND (" + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId)\n" +
                           "         AND (" + pkg_ObrotroLogDb + "LogEntry.Status = 1)\n" +
                           "         ); \n" +
                           "end;\n";

            // The returned text starts at the opening parenthesis and ends after "end;". Nothing
            // in this method executes it.
            return procedureCode;
        }

        /// <summary>
        /// Only an entry whose current Status is 1 is changed. Once the status moves off 1, later
        /// calls for that entry update nothing.
        /// </summary>
        internal override String GetProcedureCodeFor_UpdateStatus(String ObrotroLogPrefix)
        {
            // The prefix is concatenated straight onto the LogEntry table name, both in the UPDATE
            // target and in the qualified Status column.
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            String procedureCode;

            // The row is located by the pair LogEntry_RecordID and SiteId, so the same record id
            // at another site is left alone. Oracle completes an UPDATE that matches no row
            // without raising an error, so the procedure ends the same way whether or not it
            // changed anything.
            procedureCode = "(  \n" +
                           "   Status_Value IN INTEGER,  \n" +
                           "   LogEntry_RecordID_Value IN INTEGER,  \n" +
                           "   SiteId_Value IN INTEGER  \n" +
                           ")  \n" +
                           "AS  \n" +
                           "BEGIN  \n" +
                           "    UPDATE " + pkg_ObrotroLogDb + "LogEntry  \n" +
                           "      SET Status = Status_Value  \n" +
                           "      WHERE (LogEntry_RecordID = LogEntry_RecordID_Value)  \n" +
                           "        AND (SiteId = SiteId_Value)  \n" +
                           "        AND (" + pkg_ObrotroLogDb + "LogEntry.Status = 1);  \n" +
                           "END;  \n";

            // Only the parameter list and body are returned, as for the other generators.
            return procedureCode;
        }

        #region "GetProcedureCodeFor_GetLogEntries(Version1 || Version2)"
        /// <summary>
        /// Both versions return the same columns. V2 takes TIMESTAMP WITH TIME ZONE parameters,
        /// while V1 takes strings and returns DateTime formatted as text.
        /// </summary>
        internal override String GetProcedureCodeFor_GetLogEntries(String ObrotroLogPrefix)
        {
            // The choice is made each time the text is built. Whatever the availability check
            // returns at that moment decides whether callers must bind the date bounds as strings
            // or as timestamps.
            if (IsPSEAndIMAFixAvailable() == true)
                return GetProcedureCodeFor_GetLogEntriesV2(ObrotroLogPrefix);

            // V1 is the fallback whenever the check does not return true.
            return GetProcedureCodeFor_GetLogEntriesV1(ObrotroLogPrefix);
        }

        /// <summary>
        /// DateTimeBegin and DateTimeEnd must be strings in 'YY-MM-DD HH24:MI:SS' format, for
        /// example '07-03-15 14:05:00'. Both bounds are exclusive.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogEntriesV1(String ObrotroLogPrefix)
        {
            // A trace line records which body variant was generated, which is the one place the
            // V1/V2 choice is visible at run time.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogEntriesV1 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The cursor type is referenced as prefix plus PACKAGE dot CursorType, which is the
            // package OnInitializeFirstTable creates under the same name. The procedure cannot
            // compile until that package exists.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // The bounds are parsed with 'YY-MM-DD HH24:MI:SS', but each returned DateTime is
            // rendered with 'DD-MON-YYYY HH24:MI:SS', so input and output text differ in layout.
            // The null-default branches sit inside '--' SQL comments, so a null bound stays null
            // and the range test selects no rows. UserName acts as a LIKE pattern; a blank value
            // becomes '%', which matches any non-null LogonUserName.
            procedureCode = "( \n" +
                            "DateTimeBegin IN VARCHAR, \n" +
                            "DateTimeEnd IN VARCHAR, \n" +
                            "UserName  IN VARCHAR," + "\n" +
                            "LogEvent1 IN NUMBER,  LogEvent2 IN NUMBER,  LogEvent3 IN NUMBER,  LogEvent4 IN NUMBER," + "\n" +
                            "p_cursor in out " + pkg + ".CursorType" + "\n" +
                            ")" + "\n" +
                            "AS" + "\n" +
                            "ObjectType1 NUMBER;" + "\n" +
                            "ObjectType2 NUMBER;" + "\n" +
                            "iDateTimeBegin TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "iDateTimeEnd TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "iUserName Varchar2(128);" + "\n" +
                            "BEGIN" + "\n" +
                            "--IF DateTimeBegin IS NULL  THEN" + "\n" +
                            "--    iDateTimeBegin := TO_DATE('05-01-01', 'YY-MM-DD');" + "\n" +
                            "--ELSE" + "\n" +
                            "    iDateTimeBegin := to_timestamp(DateTimeBegin,'YY-MM-DD HH24:MI:SS');" + "\n" +
                            "--END IF;" + "\n" +
                            "--IF DateTimeEnd IS NULL THEN" + "\n" +
                            "--    iDateTimeEnd := LOCALTIMESTAMP + 2;" + "\n" +
                            "--ELSE" + "\n" +
                            "    iDateTimeEnd := to_timestamp(DateTimeEnd ,'YY-MM-DD HH24:MI:SS');" + "\n" +
                            "--END IF;" + "\n" +
                            "IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN" + "\n" +
                            "    iUserName := '%';" + "\n" +
                            "ELSE" + "\n" +
                            "    iUserName := UserName;" + "\n" +
                            "END IF;" + "\n" +
                            "open p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID," + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.LogEvent," + "\n" +
                            "    to_char(" + pkg_ObrotroLogDb + "LogEntry.DateTime,'DD-MON-YYYY HH24:MI:SS')," +
                            "                      -- filter" + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter" + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.Status" + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry" + "\n" +
                            "WHERE ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin)" + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.DateTime <   iDateTimeEnd)) AND" + "\n" +
                            "(" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)" + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.LogEvent in(LogEvent1,LogEvent2,LogEvent3,LogEvent4))" + "\n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime," + "\n" +
                            "        " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "        " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "END;\n";

            // Rows come ordered by DateTime, then SiteId, then LogEntry_RecordID. A row is
            // included only if its LogEvent equals one of LogEvent1 to LogEvent4, and a null
            // argument never matches, so a caller filtering on fewer events can repeat a wanted
            // value.
            return procedureCode;

        }
        #endregion

        #region "GetProcedureCodeFor_GetLogEntriesV2"
        /// <summary>
        /// The timestamps are used as passed, with no string conversion. DateTime is returned as a
        /// native timestamp rather than text.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogEntriesV2(String ObrotroLogPrefix)
        {
            // A trace line records that the timestamp variant was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogEntriesV2 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The same package and CursorType as V1 are referenced, so the package must exist
            // before this body can compile.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // The bounds arrive already typed, so no format string is involved, and each bound
            // carries its own time zone into the comparison. The same defaults are disabled as in
            // V1: a null bound leaves the range test unknown and no rows come back. The UserName
            // handling and the four-event IN list are identical to V1.
            procedureCode = "( \n" +
                            "DateTimeBegin IN TIMESTAMP WITH TIME ZONE, \n" +
                            "DateTimeEnd IN TIMESTAMP WITH TIME ZONE, \n" +
                            "UserName  IN VARCHAR," + "\n" +
                            "LogEvent1 IN NUMBER,  LogEvent2 IN NUMBER,  LogEvent3 IN NUMBER,  LogEvent4 IN NUMBER," + "\n" +
                            "p_cursor in out " + pkg + ".CursorType" + "\n" +
                            ")" + "\n" +
                            "AS" + "\n" +
                            "ObjectType1 NUMBER;" + "\n" +
                            "ObjectType2 NUMBER;" + "\n" +
                            "iDateTimeBegin TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "iDateTimeEnd TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "iUserName Varchar2(128);" + "\n" +
                            "BEGIN" + "\n" +
                            "--IF DateTimeBegin IS NULL  THEN" + "\n" +
                            "--    iDateTimeBegin := TO_DATE('1900-01-01', 'YYYY-MM-DD');" + "\n" +
                            "--ELSE" + "\n" +
                            "    iDateTimeBegin := DateTimeBegin;" + "\n" +
                            "--END IF;" + "\n" +
                            "--IF DateTimeEnd IS NULL THEN" + "\n" +
                            "--    iDateTimeEnd := iDateTimeEnd + 2;" + "\n" +
                            "--ELSE" + "\n" +
                            "    iDateTimeEnd := DateTimeEnd;" + "\n" +
                            "--END IF;" + "\n" +
                            "IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN" + "\n" +
                            "    iUserName := '%';" + "\n" +
                            "ELSE" + "\n" +
                            "    iUserName := UserName;" + "\n" +
                            "END IF;" + "\n" +
                            "open p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID," + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.LogEvent," + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.DateTime," +
                            "                      -- filter" + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter" + "\n" +
                            "    " + pkg_ObrotroLogDb + "LogEntry.Status" + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry" + "\n" +
                            "WHERE ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin)" + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.DateTime <   iDateTimeEnd)) AND" + "\n" +
                            "(" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)" + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.LogEvent in(LogEvent1,LogEvent2,LogEvent3,LogEvent4))" + "\n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime," + "\n" +
                            "        " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "        " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "END;\n";

            // The fourth column is the DateTime value itself, so readers get a date-time field in
            // that position rather than formatted text.
            return procedureCode;

        }
        #endregion

        #region "GetProcedureCodeFor_GetLogObjectsV1 || GetProcedureCodeFor_GetLogObjectsV2"
        /// <summary>
        /// This uses the same selection rule as GetLogEntries. The chosen body decides whether the
        /// date parameters are strings or timestamps.
        /// </summary>
        internal override String GetProcedureCodeFor_GetLogObjects(String ObrotroLogPrefix)
        {
            if (IsPSEAndIMAFixAvailable() == true)
                return GetProcedureCodeFor_GetLogObjectsV2(ObrotroLogPrefix);

            return GetProcedureCodeFor_GetLogObjectsV1(ObrotroLogPrefix);
        }

        /// <summary>
        /// An ObjectType of null or -1 widens the filter to the range 0 through 99999. Any other
        /// value matches that type exactly.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogObjectsV1(String ObrotroLogPrefix)
        {
            // A trace line records that the string-date object query was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogObjectsV1 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The cursor parameter refers to the shared prefix plus PACKAGE CursorType.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // Worked example: ObjectType 5 sets ObjectType1 and ObjectType2 to 5, so only type 5
            // passes. With -1, types below 0 or above 99999 are still excluded. ObjectName and
            // UserName are LIKE patterns, and each becomes '%' when blank. The join ties each
            // object to its entry on record id and site id, so an entry with no object rows
            // contributes nothing.
            procedureCode = "(\n" +
                            "  DateTimeBegin IN VARCHAR,\n" +
                            "   DateTimeEnd IN VARCHAR,\n" +
                            "   UserName  IN VARCHAR,\n" +
                            "    ObjectType IN NUMBER,\n" +
                            "   ObjectName IN VARCHAR,\n" +
                            "p_cursor in out " + pkg + ".CursorType\n" +
                            ")\n" +
                            "AS\n" +
                            "    iObjectName Varchar2(128);\n" +
                            "    ObjectType1 NUMBER;\n" +
                            "    ObjectType2 NUMBER;\n" +
                            "    iDateTimeBegin TIMESTAMP WITH TIME ZONE;\n" +
                            "    iDateTimeEnd TIMESTAMP WITH TIME ZONE;\n" +
                            "    iUserName Varchar2(128);\n" +
                            "BEGIN\n" +
                            "--    IF DateTimeBegin IS NULL  THEN\n" +
                            "--        iDateTimeBegin := TO_DATE('05-01-01', 'YY-MM-DD');\n" +
                            "--    ELSE\n" +
                            "        iDateTimeBegin := to_timestamp(DateTimeBegin,'YY-MM-DD HH24:MI:SS');\n" +
                            "--    END IF;\n" +
                            "--    IF DateTimeEnd IS NULL THEN\n" +
                            "--        iDateTimeEnd := LOCALTIMESTAMP + 2;\n" +
                            "--    ELSE\n" +
                            "        iDateTimeEnd := to_timestamp(DateTimeEnd ,'YY-MM-DD HH24:MI:SS');\n" +
                            "--    END IF;\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN\n" +
                            "        iUserName := '%';\n" +
                            "    ELSE\n" +
                            "        iUserName := UserName;\n" +
                            "    END IF;\n" +
                            "-----------\n" +
                            "IF (ObjectType IS NULL)  OR (ObjectType = -1) THEN\n" +
                            "      ObjectType1 := 0;\n" +
                            "      ObjectType2 := 99999;\n" +
                            "ELSE\n" +
                            "      ObjectType1 := ObjectType;\n" +
                            "      ObjectType2 := ObjectType;\n" +
                            "END IF;\n" +
                            "IF (ObjectName IS NULL) OR (LTRIM(ObjectName) = '') THEN\n" +
                            "   iObjectName := '%';\n" +
                            "ELSE\n" +
                            "   iObjectName := ObjectName;\n" +
                            "END IF;\n" +
                            "\n" +
                            "OPEN p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID,\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogEvent,\n" +
                            "       to_char(" + pkg_ObrotroLogDb + "LogEntry.DateTime,'DD-MON-YYYY HH24:MI:SS')," +
                            "                      -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.Status,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.Object_RecordID,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.SequenceID,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskType,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectType," +
                            "                      -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectName,\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "Object.PropertyList),\n" +
                            "       " + pkg_ObrotroLogDb + "Object.PropertyList,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskFormatResId\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " +
                            pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " + pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId\n" +
                            "WHERE  ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" +
                            pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd)) AND\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName) AND\n" +
                            "      ((" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) AND (" +
                            pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2)) AND\n" +
                            "      (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)\n" +
                            "AND " + pkg_ObrotroLogDb + "Object.Object_RecordID NOT IN ( SELECT   " + pkg_ObrotroLogDb + "ReferenceList.Object_RecordID FROM " +
                            pkg_ObrotroLogDb + "ReferenceList)\n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "END;\n";

            // Objects with any ReferenceList row carrying their Object_RecordID are left out, and
            // GetLogRefs returns those instead. The remaining objects come back one row each in
            // fourteen columns in select-list order, so editing that list shifts the column
            // ordinals every reader of the cursor sees.
            return procedureCode;
        }

        /// <summary>
        /// This is the same query as V1, but with timestamp parameters and a native DateTime
        /// column.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogObjectsV2(String ObrotroLogPrefix)
        {
            // A trace line records that the timestamp object query was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogObjectsV2 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The package name follows the same prefix plus PACKAGE rule as every other query
            // body.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // Here the bounds are assigned directly with no conversion. The same disabled defaults
            // mean a null bound returns no rows. The type range, the blank-to-'%' name patterns
            // and the ReferenceList exclusion are the same as in V1.
            procedureCode = "(\n" +
                            "  DateTimeBegin IN TIMESTAMP WITH TIME ZONE,\n" +
                            "   DateTimeEnd IN TIMESTAMP WITH TIME ZONE,\n" +
                            "   UserName  IN VARCHAR,\n" +
                            "    ObjectType IN NUMBER,\n" +
                            "   ObjectName IN VARCHAR,\n" +
                            "p_cursor in out " + pkg + ".CursorType\n" +
                            ")\n" +
                            "AS\n" +
                            "    iObjectName Varchar2(128);\n" +
                            "    ObjectType1 NUMBER;\n" +
                            "    ObjectType2 NUMBER;\n" +
                            "    iDateTimeBegin TIMESTAMP WITH TIME ZONE;\n" +
                            "    iDateTimeEnd TIMESTAMP WITH TIME ZONE;\n" +
                            "    iUserName Varchar2(128);\n" +
                            "BEGIN\n" +
                            "--    IF DateTimeBegin IS NULL  THEN\n" +
                            "--        iDateTimeBegin := TO_DATE('2005-01-01', 'YYYY-MM-DD');\n" +
                            "--    ELSE\n" +
                            "        iDateTimeBegin := DateTimeBegin;\n" +
                            "--    END IF;\n" +
                            "--    IF DateTimeEnd IS NULL THEN\n" +
                            "--        iDateTimeEnd := LOCALTIMESTAMP + 2;\n" +
                            "--    ELSE\n" +
                            "        iDateTimeEnd := DateTimeEnd;\n" +
                            "--    END IF;\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN\n" +
                            "        iUserName := '%';\n" +
                            "    ELSE\n" +
                            "        iUserName := UserName;\n" +
                            "    END IF;\n" +
                            "-----------\n" +
                            "IF (ObjectType IS NULL)  OR (ObjectType = -1) THEN\n" +
                            "      ObjectType1 := 0;\n" +
                            "      ObjectType2 := 99999;\n" +
                            "ELSE\n" +
                            "      ObjectType1 := ObjectType;\n" +
                            "      ObjectType2 := ObjectType;\n" +
                            "END IF;\n" +
                            "IF (ObjectName IS NULL) OR (LTRIM(ObjectName) = '') THEN\n" +
                            "   iObjectName := '%';\n" +
                            "ELSE\n" +
                            "   iObjectName := ObjectName;\n" +
                            "END IF;\n" +
                            "\n" +
                            "OPEN p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID,\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogEvent,\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.DateTime," +
                            "                      -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.Status,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.Object_RecordID,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.SequenceID,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskType,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectType," +
                            "                      -- filter\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectName,\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "Object.PropertyList),\n" +
                            "       " + pkg_ObrotroLogDb + "Object.PropertyList,\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskFormatResId\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " +
                            pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " + pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId\n" +
                            "WHERE  ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" +
                            pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd)) AND\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName) AND\n" +
                            "      ((" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) AND (" +
                            pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2)) AND\n" +
                            "      (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)\n" +
                            "AND " + pkg_ObrotroLogDb + "Object.Object_RecordID NOT IN ( SELECT   " + pkg_ObrotroLogDb + "ReferenceList.Object_RecordID FROM " +
                            pkg_ObrotroLogDb + "ReferenceList)\n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "END;\n";

            // The column count and order match V1, so a reader can switch variants without
            // changing ordinals; only the fourth column's type differs.
            return procedureCode;
        }
        #endregion

        #region "GetProcedureCodeFor_GetLogRefsV1 || GetProcedureCodeFor_GetLogRefsV2"

        /// <summary>
        /// This uses the same selection rule as the other query generators, and the chosen body
        /// fixes the date parameter types.
        /// </summary>
        internal override String GetProcedureCodeFor_GetLogRefs(String ObrotroLogPrefix)
        {
            if (IsPSEAndIMAFixAvailable() == true)
                return GetProcedureCodeFor_GetLogRefsV2(ObrotroLogPrefix);

            return GetProcedureCodeFor_GetLogRefsV1(ObrotroLogPrefix);
        }

        /// <summary>
        /// A row matches if either the referenced type or the object's own type falls in the range,
        /// and if either the object name or a name in the added or removed lists matches.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogRefsV1(String ObrotroLogPrefix)
        {
            // A trace line records that the string-date reference query was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogRefsV1 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The cursor type again comes from the prefix plus PACKAGE package.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // The two '--' lines at the start become part of the returned body, ahead of the
            // parameter list. When a name is given, iObjectName is the plain name, and
            // iReferenceObjectName wraps it in tab characters and '%'. For example, Srv1 becomes
            // '%', tab, Srv1, tab, '%', which matches the added or removed lists only where Srv1
            // appears between two tabs. A blank name sets both patterns to '%'.
            procedureCode = "-- reads the LogEntry and Object data (including ObjectId) using DateTime, UserName, and ObjectType filters" + "\n" +
                            "-- joining LogEntry-, Object-, and Reference-tables" + "\n" +
                            "(" + "\n" +
                            "  DateTimeBegin IN VARCHAR," + "\n" +
                            "   DateTimeEnd IN VARCHAR," + "\n" +
                            "   UserName  IN VARCHAR," + "\n" +
                            "    ReferenceObjectType IN NUMBER," + "\n" +
                            "   ReferenceObjectName IN VARCHAR," + "\n" +
                            "   p_cursor in out " + pkg + ".CursorType" + "\n" +
                            ")" + "\n" +
                            "AS" + "\n" +
                            "    iObjectName Varchar2(128);" + "\n" +
                            "    iReferenceObjectName Varchar2(128);" + "\n" +
                            "    ObjectType1 NUMBER;" + "\n" +
                            "    ObjectType2 NUMBER;" + "\n" +
                            "    iDateTimeBegin TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "    iDateTimeEnd TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "    iUserName Varchar2(128);" + "\n" +
                            "BEGIN" + "\n" +
                            "    iDateTimeBegin := to_timestamp(DateTimeBegin,'YY-MM-DD HH24:MI:SS');" + "\n" +
                            "    iDateTimeEnd := to_timestamp(DateTimeEnd ,'YY-MM-DD HH24:MI:SS');" + "\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN" + "\n" +
                            "        iUserName := '%';" + "\n" +
                            "    ELSE" + "\n" +
                            "        iUserName := UserName;" + "\n" +
                            "    END IF;" + "\n" +
                            "-----------" + "\n" +
                            "IF (ReferenceObjectType IS NULL)  OR (ReferenceObjectType = -1) THEN" + "\n" +
                            "      ObjectType1 := 0;" + "\n" +
                            "      ObjectType2 := 99999;" + "\n" +
                            "ELSE" + "\n" +
                            "      ObjectType1 := ReferenceObjectType;" + "\n" +
                            "      ObjectType2 := ReferenceObjectType;" + "\n" +
                            "END IF;" + "\n" +
                            "IF (ReferenceObjectName IS NULL) OR (LTRIM(ReferenceObjectName) = '') THEN" + "\n" +
                            "   iObjectName := '%';" + "\n" +
                            "   iReferenceObjectName := iObjectName;" + "\n" +
                            "ELSE" + "\n" +
                            "   iObjectName := ReferenceObjectName;" + "\n" +
                            "   iReferenceObjectName := '%' || chr(9) || ReferenceObjectName || chr(9) || '%';" + "\n" +
                            "END IF;" + "\n" +
                            "" + "\n" +
                            "OPEN p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogEvent," + "\n" +
                            "       to_char(" + pkg_ObrotroLogDb + "LogEntry.DateTime,'DD-MON-YYYY HH24:MI:SS')," +
                            "                      -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.Status," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.Object_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.SequenceID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskType," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectType," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectName," + "\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "Object.PropertyList)," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.PropertyList," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskFormatResId," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ReferenceList_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ObjectType," +
                            "                -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.SequenceID" + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry" + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " +
                            pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " + pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND" + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId" + "\n" +
                            "     INNER JOIN  " + pkg_ObrotroLogDb + "ReferenceList ON " +
                            pkg_ObrotroLogDb + "Object.Object_RecordID = " + pkg_ObrotroLogDb + "ReferenceList.Object_RecordID AND" + "\n" +
                            "                 " + pkg_ObrotroLogDb + "Object.SiteId = " + pkg_ObrotroLogDb + "ReferenceList.SiteId" + "\n" +
                            "" + "\n" +
                            "WHERE" + "\n" +
                            "      ( (" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND" +
                            " (" + pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd) )" + "\n" +
                            " AND" + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)" + "\n" +
                            " AND" + "\n" +
                            " ( \n" +
                            "\t ( (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType >= ObjectType1) \n" +
                            "          AND" + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType <= ObjectType2) \n" +
                            "    )" + "\n" +
                            "\t OR \n" +
                            "    ( " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) \n" +
                            "          AND" + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2) \n" +
                            "    ) \n" +
                            " ) \n" +
                            "AND \n" +
                            "  \t ( (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName) \n" +
                            "\t   OR \n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded LIKE iReferenceObjectName) \n" +
                            "\t   OR \n" +
                            "\t   (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved LIKE iReferenceObjectName) \n" +
                            "    ) \n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "\n" +
                            "END;\n";

            // The join to ReferenceList yields one row per reference record, so an object with
            // three matching reference rows appears three times. Each of those rows carries that
            // reference's ReferenceList_RecordID, ObjectType and SequenceID in the last three of
            // seventeen columns. For example, with ObjectType 7, an object of type 7 is returned
            // with all its references, whatever their types.
            return procedureCode;
        }

        /// <summary>
        /// This is the same query as V1, with timestamp parameters and a native DateTime column.
        /// </summary>
        internal String GetProcedureCodeFor_GetLogRefsV2(String ObrotroLogPrefix)
        {
            // A trace line records that the timestamp reference query was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogRefsV2 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The same prefix plus PACKAGE cursor type is used.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // The bounds are taken as passed. The tab-wrapped reference pattern, the either-type
            // range test and the three-way name test are the same as in V1, and the leading '--'
            // lines again become part of the body.
            procedureCode = "-- reads the LogEntry and Object data (including ObjectId) using DateTime, UserName, and ObjectType filters" + "\n" +
                            "-- joining LogEntry-, Object-, and Reference-tables" + "\n" +
                            "(" + "\n" +
                            "  DateTimeBegin IN TIMESTAMP WITH TIME ZONE," + "\n" +
                            "   DateTimeEnd IN TIMESTAMP WITH TIME ZONE," + "\n" +
                            "   UserName  IN VARCHAR," + "\n" +
                            "    ReferenceObjectType IN NUMBER," + "\n" +
                            "   ReferenceObjectName IN VARCHAR," + "\n" +
                            "   p_cursor in out " + pkg + ".CursorType" + "\n" +
                            ")" + "\n" +
                            "AS" + "\n" +
                            "    iObjectName Varchar2(128);" + "\n" +
                            "    iReferenceObjectName Varchar2(128);" + "\n" +
                            "    ObjectType1 NUMBER;" + "\n" +
                            "    ObjectType2 NUMBER;" + "\n" +
                            "    iDateTimeBegin TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "    iDateTimeEnd TIMESTAMP WITH TIME ZONE;" + "\n" +
                            "    iUserName Varchar2(128);" + "\n" +
                            "BEGIN" + "\n" +
                            "    iDateTimeBegin := DateTimeBegin;" + "\n" +
                            "    iDateTimeEnd := DateTimeEnd;" + "\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN" + "\n" +
                            "        iUserName := '%';" + "\n" +
                            "    ELSE" + "\n" +
                            "        iUserName := UserName;" + "\n" +
                            "    END IF;" + "\n" +
                            "-----------" + "\n" +
                            "IF (ReferenceObjectType IS NULL)  OR (ReferenceObjectType = -1) THEN" + "\n" +
                            "      ObjectType1 := 0;" + "\n" +
                            "      ObjectType2 := 99999;" + "\n" +
                            "ELSE" + "\n" +
                            "      ObjectType1 := ReferenceObjectType;" + "\n" +
                            "      ObjectType2 := ReferenceObjectType;" + "\n" +
                            "END IF;" + "\n" +
                            "IF (ReferenceObjectName IS NULL) OR (LTRIM(ReferenceObjectName) = '') THEN" + "\n" +
                            "   iObjectName := '%';" + "\n" +
                            "   iReferenceObjectName := iObjectName;" + "\n" +
                            "ELSE" + "\n" +
                            "   iObjectName := ReferenceObjectName;" + "\n" +
                            "   iReferenceObjectName := '%' || chr(9) || ReferenceObjectName || chr(9) || '%';" + "\n" +
                            "END IF;" + "\n" +
                            "" + "\n" +
                            "OPEN p_cursor for SELECT " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.SiteId," + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogEvent," + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.DateTime," +
                            "                      -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.LogonUserName," +
                            "                 -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "LogEntry.Status," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.Object_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.SequenceID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskType," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectType," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.ObjectName," + "\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "Object.PropertyList)," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.PropertyList," + "\n" +
                            "       " + pkg_ObrotroLogDb + "Object.AdminTaskFormatResId," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ReferenceList_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ObjectType," +
                            "                -- filter" + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.SequenceID" + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry" + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " +
                            pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " + pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND" + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId" + "\n" +
                            "     INNER JOIN  " + pkg_ObrotroLogDb + "ReferenceList ON " +
                            pkg_ObrotroLogDb + "Object.Object_RecordID = " + pkg_ObrotroLogDb + "ReferenceList.Object_RecordID AND" + "\n" +
                            "                 " + pkg_ObrotroLogDb + "Object.SiteId = " + pkg_ObrotroLogDb + "ReferenceList.SiteId" + "\n" +
                            "" + "\n" +
                            "WHERE" + "\n" +
                            "      ( (" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND" +
                            " (" + pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd) )" + "\n" +
                            " AND" + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)" + "\n" +
                            " AND" + "\n" +
                            " ( \n" +
                            "\t ( (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType >= ObjectType1) \n" +
                            "          AND" + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType <= ObjectType2) \n" +
                            "    )" + "\n" +
                            "\t OR \n" +
                            "    ( " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) \n" +
                            "          AND" + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2) \n" +
                            "    ) \n" +
                            " ) \n" +
                            "AND \n" +
                            "  \t ( (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName) \n" +
                            "\t   OR \n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded LIKE iReferenceObjectName) \n" +
                            "\t   OR \n" +
                            "\t   (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved LIKE iReferenceObjectName) \n" +
                            "    ) \n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "LogEntry.DateTime,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.SiteId,\n" +
                            "         " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID;" + "\n" +
                            "\n" +
                            "END;\n";

            // The seventeen columns keep V1's order, with the fourth now a native timestamp.
            return procedureCode;
        }
        #endregion

        /// <summary>
        /// Rows are filtered by both site id and object record id and are ordered by record id. The
        /// LENGTH columns give the size of each name list next to its value.
        /// </summary>
        internal override String GetProcedureCodeFor_GetRefsByKeys(String ObrotroLogPrefix)
        {
            // There is no V1/V2 split here because the procedure takes no dates, only two numeric
            // keys.
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The cursor parameter needs the same prefix plus PACKAGE package as the other bodies.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // Parameters declared without a mode, such as SearchSiteID, default to IN in PL/SQL.
            // The rows are one object's reference records, matched by site and object record id.
            // No date, user, type or name filter applies, so every reference record for that pair
            // is returned.
            procedureCode = "-- reads a ReferenceList records associated with an object" + "\n" +
                            "(" + "\n" +
                            "   SearchSiteID NUMBER," + "\n" +
                            "   SearchObjectRecordID NUMBER," + "\n" +
                            "   p_cursor in out " + pkg + ".CursorType" + "\n" +
                            ")" + "\n" +
                            "AS" + "\n" +
                            "BEGIN" + "\n" +
                            "OPEN p_cursor for SELECT" + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ReferenceList_RecordID," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ObjectType," +
                            "    -- filter" + "\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded)," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.FormatResId_Added," + "\n" +
                            "       LENGTH(" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved)," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.FormatResId_Removed," + "\n" +
                            "       " + pkg_ObrotroLogDb + "ReferenceList.SequenceID" + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "ReferenceList" + "\n" +
                            "WHERE (" + pkg_ObrotroLogDb + "ReferenceList.SiteId = SearchSiteID AND " +
                            pkg_ObrotroLogDb + "ReferenceList.Object_RecordID = SearchObjectRecordID)" + "\n" +
                            "ORDER BY " + pkg_ObrotroLogDb + "ReferenceList.ReferenceList_RecordID;" + "\n" +
                            "END;\n";

            // The nine columns come back in the order listed. Because no join is involved, the row
            // count equals the number of reference records for the pair, which may be zero.
            return procedureCode;
        }

        #region "GetProcedureCodeFor_GetCountsV1 || GetProcedureCodeFor_GetCountsV2"
        /// <summary>
        /// The procedure returns one row of three counts: log entries, objects without references,
        /// and objects with references. Each count uses the same filters as the matching query
        /// procedure.
        /// </summary>
        internal override String GetProcedureCodeFor_GetCounts(String ObrotroLogPrefix)
        {
            // The same availability check picks the counting body, so the counts use the same date
            // parameter types as the query procedures generated alongside them.
            if (IsPSEAndIMAFixAvailable() == true)
                return GetProcedureCodeFor_GetCountsV2(ObrotroLogPrefix);

            return GetProcedureCodeFor_GetCountsV1(ObrotroLogPrefix);
        }

        /// <summary>
        /// The reference count here compares the name lists against the plain ObjectName pattern,
        /// without the tab wrapping used by GetLogRefs. The two can therefore differ when a name is
        /// given.
        /// </summary>
        internal String GetProcedureCodeFor_GetCountsV1(String ObrotroLogPrefix)
        {
            // A trace line records that the string-date count procedure was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetCountsV1 called");
            // iLRCount counts joined reference rows, one per reference record, not distinct
            // objects, just as GetLogRefs returns one row per reference.
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The cursor type comes from the same prefix plus PACKAGE package.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // Only the log-entry count applies the four LogEvent arguments; the two object counts
            // ignore them and filter on type and name instead. For example, with events 1,1,1,1
            // and ObjectType 5, iLECount counts in-range entries of event 1, while iLOCount and
            // iLRCount count type-5 objects belonging to entries of any event.
            procedureCode = "(        " + "\n" +
                            "DateTimeBegin IN VARCHAR,        " + "\n" +
                            "DateTimeEnd IN VARCHAR,        " + "\n" +
                            "UserName  IN VARCHAR,       " + "\n" +
                            "LogEvent1 IN NUMBER,  LogEvent2 IN NUMBER,  LogEvent3 IN NUMBER,  LogEvent4 IN NUMBER,       " + "\n" +
                            "ObjectType IN NUMBER, ObjectName IN VARCHAR, " + "\n" +
                            "p_cursor in out " + pkg + ".CursorType " + "\n" +
                            ")       " + "\n" +
                            "AS       " + "\n" +
                            "ObjectType1 NUMBER;       " + "\n" +
                            "ObjectType2 NUMBER;       " + "\n" +
                            "iDateTimeBegin TIMESTAMP WITH TIME ZONE;       " + "\n" +
                            "iDateTimeEnd TIMESTAMP WITH TIME ZONE;       " + "\n" +
                            "iUserName Varchar2(128);    " + "\n" +
                            "iObjectName Varchar2(128);    " + "\n" +
                            "iLECount NUMBER; " + "\n" +
                            "iLOCount NUMBER; " + "\n" +
                            "iLRCount NUMBER; " + "\n" +
                            "    " + "\n" +
                            "/* Verify input parameters and set worker variables accordingly */ " + "\n" +
                            "BEGIN       " + "\n" +
                            "    iDateTimeBegin := to_timestamp(DateTimeBegin,'YY-MM-DD HH24:MI:SS');\n" +
                            "    iDateTimeEnd := to_timestamp(DateTimeEnd ,'YY-MM-DD HH24:MI:SS');\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN       " + "\n" +
                            "        iUserName := '%';       " + "\n" +
                            "    ELSE       " + "\n" +
                            "        iUserName := UserName;       " + "\n" +
                            "    END IF;       " + "\n" +
                            "    IF (ObjectType IS NULL)  OR (ObjectType = -1) THEN " + "\n" +
                            "        ObjectType1 := 0; " + "\n" +
                            "        ObjectType2 := 99999; " + "\n" +
                            "    ELSE " + "\n" +
                            "        ObjectType1 := ObjectType; " + "\n" +
                            "        ObjectType2 := ObjectType; " + "\n" +
                            "    END IF; " + "\n" +
                            "    IF (ObjectName IS NULL) OR (LTRIM(ObjectName) = '') THEN " + "\n" +
                            "        iObjectName := '%'; " + "\n" +
                            "    ELSE " + "\n" +
                            "        iObjectName := ObjectName; " + "\n" +
                            "    END IF; " + "\n" +
                            "/* Now perform actual SELECT statements to get counts */ " + "\n" +
                            "SELECT COUNT(*) INTO iLECount       " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry       " + "\n" +
                            "WHERE ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin)       " + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.DateTime <   iDateTimeEnd)) AND       " + "\n" +
                            "(" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)       " + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.LogEvent in(LogEvent1,LogEvent2,LogEvent3,LogEvent4));       " + "\n" +
                            "--      " + "\n" +
                            "SELECT COUNT(*) INTO iLOCount      " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry      " + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " +
                            pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND      " + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId      " + "\n" +
                            "WHERE  ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" + pkg_ObrotroLogDb +
                            "LogEntry.DateTime < iDateTimeEnd)) AND      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName) AND      " + "\n" +
                            "      ((" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) AND (" + pkg_ObrotroLogDb +
                            "Object.ObjectType <= ObjectType2)) AND      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)      " + "\n" +
                            "AND " + pkg_ObrotroLogDb + "Object.Object_RecordID NOT IN ( SELECT   " + pkg_ObrotroLogDb +
                            "ReferenceList.Object_RecordID FROM " + pkg_ObrotroLogDb + "ReferenceList)      " + "\n" +
                            ";      " + "\n" +
                            "--     " + "\n" +
                            "SELECT COUNT(*) into iLRCount     " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry     " + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " +
                            pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND     " + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId     " + "\n" +
                            "     INNER JOIN  " + pkg_ObrotroLogDb + "ReferenceList ON " + pkg_ObrotroLogDb + "Object.Object_RecordID = " +
                            pkg_ObrotroLogDb + "ReferenceList.Object_RecordID AND     " + "\n" +
                            "                 " + pkg_ObrotroLogDb + "Object.SiteId = " + pkg_ObrotroLogDb + "ReferenceList.SiteId     " + "\n" +
                            "     " + "\n" +
                            "WHERE     " + "\n" +
                            "      ( (" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" +
                            pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd) )     " + "\n" +
                            " AND     " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)     " + "\n" +
                            " AND     " + "\n" +
                            " (      " + "\n" +
                            "\t ( (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType >= ObjectType1)      " + "\n" +
                            "          AND     " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType <= ObjectType2)      " + "\n" +
                            "    )     " + "\n" +
                            "\t OR      " + "\n" +
                            "    (      " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1)      " + "\n" +
                            "          AND     " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2)      " + "\n" +
                            "    )      " + "\n" +
                            " )      " + "\n" +
                            "AND      " + "\n" +
                            "  \t ( (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)      " + "\n" +
                            "\t   OR      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded LIKE iObjectName)      " + "\n" +
                            "\t   OR      " + "\n" +
                            "\t   (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved LIKE iObjectName)      " + "\n" +
                            "    )      " + "\n" +
                            ";     " + "\n" +
                            "   " + "\n" +
                            "open p_cursor for select iLECount, iLOCount, iLRCount from dual; " + "\n" +
                            "END;       \n" +
                            " \n";
            // Each SELECT COUNT(*) INTO yields exactly one value even when nothing matches, so no
            // NO_DATA_FOUND case arises and an empty range comes back as zeros.
            return procedureCode;
        }

        /// <summary>
        /// This is the same as V1, but the date bounds arrive as timestamps.
        /// </summary>
        internal String GetProcedureCodeFor_GetCountsV2(String ObrotroLogPrefix)
        {
            // A trace line records that the timestamp count procedure was generated.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetCountsV2 called");
            String pkg_ObrotroLogDb = ObrotroLogPrefix;
            // The same package prefix rule applies to the cursor type here.
            String pkg = pkg_ObrotroLogDb + "PACKAGE";
            String procedureCode;

            // The bounds are assigned directly. The three counts, their filters and the plain-name
            // pattern used for the reference lists are the same as in V1.
            procedureCode = "(        " + "\n" +
                            "DateTimeBegin IN TIMESTAMP WITH TIME ZONE,        " + "\n" +
                            "DateTimeEnd IN TIMESTAMP WITH TIME ZONE,        " + "\n" +
                            "UserName  IN VARCHAR,       " + "\n" +
                            "LogEvent1 IN NUMBER,  LogEvent2 IN NUMBER,  LogEvent3 IN NUMBER,  LogEvent4 IN NUMBER,       " + "\n" +
                            "ObjectType IN NUMBER, ObjectName IN VARCHAR, " + "\n" +
                            "p_cursor in out " + pkg + ".CursorType " + "\n" +
                            ")       " + "\n" +
                            "AS       " + "\n" +
                            "ObjectType1 NUMBER;       " + "\n" +
                            "ObjectType2 NUMBER;       " + "\n" +
                            "iDateTimeBegin TIMESTAMP WITH TIME ZONE;       " + "\n" +
                            "iDateTimeEnd TIMESTAMP WITH TIME ZONE;       " + "\n" +
                            "iUserName Varchar2(128);    " + "\n" +
                            "iObjectName Varchar2(128);    " + "\n" +
                            "iLECount NUMBER; " + "\n" +
                            "iLOCount NUMBER; " + "\n" +
                            "iLRCount NUMBER; " + "\n" +
                            "    " + "\n" +
                            "/* Verify input parameters and set worker variables accordingly */ " + "\n" +
                            "BEGIN       " + "\n" +
                            "    iDateTimeBegin := DateTimeBegin;       " + "\n" +
                            "    iDateTimeEnd := DateTimeEnd;       " + "\n" +
                            "    IF (UserName IS NULL) OR (LTRIM(UserName) = '')   THEN       " + "\n" +
                            "        iUserName := '%';       " + "\n" +
                            "    ELSE       " + "\n" +
                            "        iUserName := UserName;       " + "\n" +
                            "    END IF;       " + "\n" +
                            "    IF (ObjectType IS NULL)  OR (ObjectType = -1) THEN " + "\n" +
                            "        ObjectType1 := 0; " + "\n" +
                            "        ObjectType2 := 99999; " + "\n" +
                            "    ELSE " + "\n" +
                            "        ObjectType1 := ObjectType; " + "\n" +
                            "        ObjectType2 := ObjectType; " + "\n" +
                            "    END IF; " + "\n" +
                            "    IF (ObjectName IS NULL) OR (LTRIM(ObjectName) = '') THEN " + "\n" +
                            "        iObjectName := '%'; " + "\n" +
                            "    ELSE " + "\n" +
                            "        iObjectName := ObjectName; " + "\n" +
                            "    END IF; " + "\n" +
                            "/* Now perform actual SELECT statements to get counts */ " + "\n" +
                            "SELECT COUNT(*) INTO iLECount       " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry       " + "\n" +
                            "WHERE ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin)       " + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.DateTime <   iDateTimeEnd)) AND       " + "\n" +
                            "(" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)       " + "\n" +
                            "AND (" + pkg_ObrotroLogDb + "LogEntry.LogEvent in(LogEvent1,LogEvent2,LogEvent3,LogEvent4));       " + "\n" +
                            "--      " + "\n" +
                            "SELECT COUNT(*) INTO iLOCount      " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry      " + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " +
                            pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND      " + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId      " + "\n" +
                            "WHERE  ((" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" + pkg_ObrotroLogDb +
                            "LogEntry.DateTime < iDateTimeEnd)) AND      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName) AND      " + "\n" +
                            "      ((" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1) AND (" + pkg_ObrotroLogDb +
                            "Object.ObjectType <= ObjectType2)) AND      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)      " + "\n" +
                            "AND " + pkg_ObrotroLogDb + "Object.Object_RecordID NOT IN ( SELECT   " + pkg_ObrotroLogDb +
                            "ReferenceList.Object_RecordID FROM " + pkg_ObrotroLogDb + "ReferenceList)      " + "\n" +
                            ";      " + "\n" +
                            "--     " + "\n" +
                            "SELECT COUNT(*) into iLRCount     " + "\n" +
                            "FROM " + pkg_ObrotroLogDb + "LogEntry     " + "\n" +
                            "     INNER JOIN " + pkg_ObrotroLogDb + "Object ON " + pkg_ObrotroLogDb + "LogEntry.LogEntry_RecordID = " +
                            pkg_ObrotroLogDb + "Object.LogEntry_RecordID AND     " + "\n" +
                            "                " + pkg_ObrotroLogDb + "LogEntry.SiteId = " + pkg_ObrotroLogDb + "Object.SiteId     " + "\n" +
                            "     INNER JOIN  " + pkg_ObrotroLogDb + "ReferenceList ON " + pkg_ObrotroLogDb + "Object.Object_RecordID = " +
                            pkg_ObrotroLogDb + "ReferenceList.Object_RecordID AND     " + "\n" +
                            "                 " + pkg_ObrotroLogDb + "Object.SiteId = " + pkg_ObrotroLogDb + "ReferenceList.SiteId     " + "\n" +
                            "     " + "\n" +
                            "WHERE     " + "\n" +
                            "      ( (" + pkg_ObrotroLogDb + "LogEntry.DateTime > iDateTimeBegin) AND (" +
                            pkg_ObrotroLogDb + "LogEntry.DateTime < iDateTimeEnd) )     " + "\n" +
                            " AND     " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "LogEntry.LogonUserName LIKE iUserName)     " + "\n" +
                            " AND     " + "\n" +
                            " (      " + "\n" +
                            "\t ( (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType >= ObjectType1)      " + "\n" +
                            "          AND     " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectType <= ObjectType2)      " + "\n" +
                            "    )     " + "\n" +
                            "\t OR      " + "\n" +
                            "    (      " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType >= ObjectType1)      " + "\n" +
                            "          AND     " + "\n" +
                            "        (" + pkg_ObrotroLogDb + "Object.ObjectType <= ObjectType2)      " + "\n" +
                            "    )      " + "\n" +
                            " )      " + "\n" +
                            "AND      " + "\n" +
                            "  \t ( (" + pkg_ObrotroLogDb + "Object.ObjectName LIKE iObjectName)      " + "\n" +
                            "\t   OR      " + "\n" +
                            "      (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesAdded LIKE iObjectName)      " + "\n" +
                            "\t   OR      " + "\n" +
                            "\t   (" + pkg_ObrotroLogDb + "ReferenceList.ObjectNamesRemoved LIKE iObjectName)      " + "\n" +
                            "    )      " + "\n" +
                            ";     " + "\n" +
                            "   " + "\n" +
                            "open p_cursor for select iLECount, iLOCount, iLRCount from dual; " + "\n" +
                            "END;       \n" +
                            " \n";

            // The single-row cursor has the same three columns in the same order as in V1.
            return procedureCode;
        }
        #endregion

        /// <summary>
        /// Adds a named string input parameter through the provider-neutral DbCommand API, so the
        /// parameter object comes from the command's own CreateParameter.
        /// </summary>
        private static void AddStringParameter(DbCommand command, String parameterName, String value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            // DbType.String marks the value as Unicode text.
            parameter.DbType = System.Data.DbType.String;
            // A null value is sent as DBNull, because a null parameter Value is not accepted as
            // SQL NULL.
            parameter.Value = (value != null) ? (object)value : DBNull.Value;
            // Parameters are appended in call order, and FindObject adds them in the same order as
            // their placeholders appear in its query.
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Used when the configured farm name is written into the generated GetFarmData body, where
        /// it sits between single quotes.
        /// </summary>
        private static String EscapeSqlLiteral(String value)
        {
            // This doubles single quotes so the value can sit inside a SQL string literal. For
            // example, "O'Hara" becomes "O''Hara". A null value stays null.
            return (value == null) ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The lookup is limited to the cached schema and is read through the current transaction.
        /// A query failure is reported only through ErrorMessage and returns false, so a caller
        /// cannot tell "not found" apart from "lookup failed" by the return value alone.
        /// </summary>
        private bool FindObject(string objectName, string objectType, ref string ErrorMessage)
        {
            // The message is cleared first so a stale message from an earlier call cannot look
            // like a failure of this one.
            ErrorMessage = "";
            // Owner, name and type are bound as parameters rather than pasted into the text.
            // sys.all_objects lists only objects the current user can access, so an object the
            // user cannot see reads as absent.
            string commandText =
                "SELECT object_name from sys.all_objects " +
                "WHERE (owner = :pOwner) AND (object_name = :pObjectName) AND (object_type = :pObjectType)";

            // CreateCommand yields an OracleCommand on this connection.
            DbCommand anyCommand = CreateCommand(commandText);
            // All three values are upper-cased because the data dictionary stores unquoted
            // identifiers in upper case. A lower-case name would never match.
            AddStringParameter(anyCommand, "pOwner", mySchemaName.ToUpper());
            // For example, the package name X_PACKAGE or a mixed-case X_Package is both searched
            // as X_PACKAGE.
            AddStringParameter(anyCommand, "pObjectName", objectName.ToUpper());
            // The callers shown pass PROCEDURE, TABLE or PACKAGE, which match the data
            // dictionary's type names once upper-cased.
            AddStringParameter(anyCommand, "pObjectType", objectType.ToUpper());
            // Null marks a failed execution, and the check below relies on it staying null when
            // ExecuteReader throws.
            DbDataReader dbDataReader = null;
            // The default is false, so any path that does not reach a successful Read reports the
            // object as absent.
            bool objectExists = false;
            // The command is tied to the transaction from GetTransaction, so it runs alongside the
            // other commands this class issues.
            anyCommand.Transaction = GetTransaction();

            try
            {
                // Only the execute call is guarded. Its exception is traced and its message is
                // stored, and the method then returns false.
                dbDataReader = anyCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Concat("FindObject: ", ex));
                ErrorMessage = ex.Message;
            }

            if (dbDataReader != null)
            {
                // Any returned row counts as found, and no further rows are read.
                if (dbDataReader.Read())
                {
                    objectExists = true;
                }
                // The reader is closed before the command is disposed, so the connection is free
                // for the next command.
                dbDataReader.Close();
            }

            // Disposal happens on both the success and failure paths.
            anyCommand.Dispose();

            // Failure and absence both give false; only ErrorMessage tells them apart.
            return (objectExists);
        }

        /// <summary>
        /// Procedure existence is checked only within the cached schema name.
        /// </summary>
        internal override bool FindStoredProcedure(String procedureName, ref String ErrorMessage)
        {
            // The message is cleared before delegating, although FindObject clears it again.
            ErrorMessage = "";
            // The type string PROCEDURE limits the match to standalone procedures, so a function
            // or a package member with the same name reads as absent.
            bool procedureExists = this.FindObject(procedureName, "PROCEDURE", ref ErrorMessage);
            return (procedureExists);
        }

        /// <summary>
        /// Table existence is checked within the cached schema name.
        /// </summary>
        internal override bool FindTable(TableAccess tableAccess, ref String ErrorMessage)
        {
            // The message is cleared before delegating, as in FindStoredProcedure.
            ErrorMessage = "";
            // The full table name from TableAccess is the one looked up, and it is upper-cased in
            // FindObject.
            string tableName = tableAccess.GetTableName();
            // The type string TABLE excludes views and other objects of the same name.
            bool tableExists = this.FindObject(tableName, "TABLE", ref ErrorMessage);
            return (tableExists);
        }

        /// <summary>
        /// Reads only the two cached fields. Until ReadSchemaName succeeds, every name passes
        /// through unchanged.
        /// </summary>
        String GetObjectNameWithSchemaName(String objectName)
        {
            // Names are qualified only when a schema is known and it differs from the connecting
            // user. For example, with schema "LOGDB" and a different user, "X_LogEntry" becomes
            // "LOGDB.X_LogEntry".
            if ((mySchemaName != "") && (myIsOwner != true))
            {
                // Concatenating a string with the char '.' produces a string, so the result is
                // schema, dot, name.
                objectName = mySchemaName + '.' + objectName;
            }

            return (objectName);
        }

        /// <summary>
        /// Exposes the same qualification rule through the base-class override, so names obtained
        /// this way agree with those in INSERT and refresh statements.
        /// </summary>
        internal override String GetDatabaseObjectName(String objectName)
        {
            return GetObjectNameWithSchemaName(objectName);
        }

        #region "GetServerVersion"
        /// <summary>
        /// The result drives only the supported/unsupported decision made in VerifyDatabaseAndFarm.
        /// </summary>
        OracleServerVersion GetServerVersion(ref String ErrorMessage)
        {
            // The message is cleared so that only this call's failure, if any, is reported.
            ErrorMessage = "";
            // Starting from ServerNotSupported means every early exit or unmatched banner reports
            // an unsupported server.
            OracleServerVersion serverVersion = OracleServerVersion.ServerNotSupported;
            // Only the CORE line of V$VERSION is read. If no row matches, or the query fails, the
            // result stays ServerNotSupported and ErrorMessage carries any exception text.
            String commandText = "SELECT BANNER FROM V$VERSION WHERE BANNER LIKE 'CORE%'";
            // This is an OracleCommand on the current connection, as created by CreateCommand.
            DbCommand anyCommand = this.CreateCommand(commandText);
            DbDataReader dbDataReader = null;
            // The query joins the current transaction like the other lookups in this class.
            anyCommand.Transaction = this.GetTransaction();

            try
            {
                // V$VERSION must be readable by the connecting user, otherwise this call throws
                // and is caught below.
                dbDataReader = anyCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetServerVersion: " + ex.ToString());
                ErrorMessage = ex.Message;
                // The reader is reset explicitly so the null check below skips reading.
                dbDataReader = null;
            }

            // The banner is parsed only when execution succeeded.
            if (dbDataReader != null)
            {
                if (dbDataReader.Read())
                {
                    // GetString(0) reads the BANNER column as text.
                    String productBanner = dbDataReader.GetString(0);
                    // The banner is split on tab characters and the second field is read as the
                    // version. For example, "CORE\t10.2.0.1.0\tProduction" gives "10.2.0.1.0", so
                    // major is 10 and minor is 2. A banner without a tab makes the index access
                    // throw.
                    String[] bannerParts = productBanner.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    String[] versionParts = bannerParts[1].Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                    // Convert.ToInt32 throws FormatException for a non-numeric part. These parse
                    // steps are outside the try, so their exceptions reach the caller.
                    Int64 major = Convert.ToInt32(versionParts[0]);
                    Int64 minor = Convert.ToInt32(versionParts[1]);
                    // This value is parsed and then discarded. Its effect is that a version string
                    // with fewer than three dotted parts, or a non-numeric third part, throws here
                    // rather than being accepted.
                    Convert.ToInt32(versionParts[2]);
                    // Mapping: 9.2 and later 9.x give Server9_2. 10.2 and later 10.x, and any
                    // major above 10 (for example 11.1), give Server10_2. Anything else, such as
                    // 9.0 or 10.1, stays ServerNotSupported, and VerifyDatabaseAndFarm then
                    // rejects the database.
                    if (major == 9 && minor >= 2)
                    {
                        serverVersion = OracleServerVersion.Server9_2;
                    }
                    else if ((major == 10 && minor >= 2) || major > 10)
                    {
                        serverVersion = OracleServerVersion.Server10_2;
                    }
                }
                // The reader is closed and cleared whether or not a banner row was read.
                dbDataReader.Close();
                dbDataReader = null;
            }

            // The command is disposed on both the success and failure paths.
            anyCommand.Dispose();

            // The returned value goes straight into myOracleServerVersion in
            // VerifyDatabaseAndFarm.
            return (serverVersion);
        }
        #endregion

        // This function enumerates the sys.all_objects to find out what owns the obrotroLogDb_GetFarmData stored procedure.
        internal LogResult GetOwnerName(TableAccess tableAccess, String farmName, ref String ownerName, ref String ErrorMessage)
        {
            // Both outputs are cleared at entry, so a FarmNotConfigured result leaves ownerName
            // empty.
            ErrorMessage = "";
            ownerName = "";
            // UPPER is applied inside the query, so the mixed-case X_GetFarmData matches
            // X_GETFARMDATA. No owner or type filter is used, so any visible object with that name
            // in any schema becomes a candidate.
            String commandText = "SELECT owner from sys.all_objects " +
                                 "WHERE (object_name = UPPER(:pObjectName))";

            // The owners are collected before any procedure is called, so the reader is closed
            // before the next command runs on the same connection and transaction.
            ArrayList ownerList = new ArrayList();

            // This first command only lists owners; each owner's procedure is called with its own
            // command afterwards.
            DbCommand anyCommand = this.CreateCommand(commandText);
            // The searched name is the table prefix plus GetFarmData, the same name
            // OnInitializeFirstTable creates.
            AddStringParameter(anyCommand, "pObjectName", tableAccess.ObrotroLogPrefix + "GetFarmData");
            DbDataReader dbDataReader = null;
            // The owner listing runs inside the current transaction.
            anyCommand.Transaction = this.GetTransaction();

            try
            {
                dbDataReader = anyCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetOwnerName: " + ex.ToString());
                ErrorMessage = ex.Message;
                dbDataReader = null;
            }

            if (dbDataReader != null)
            {
                // Every returned owner is collected. There is no ORDER BY, so when two schemas
                // hold a procedure for the same farm, which one wins depends on row order.
                while (dbDataReader.Read())
                {
                    String aOwner = dbDataReader.GetString(0);
                    ownerList.Add(aOwner);
                }
                dbDataReader.Close();
                dbDataReader = null;
            }

            // The listing command is released before any owner's procedure is called.
            anyCommand.Dispose();
            anyCommand = null;

            // Candidates are tried one by one, and each is called through its own stored-procedure
            // command.
            foreach (String aOwner in ownerList)
            {
                // The result is reset for each owner so one owner's failure does not carry into
                // the next.
                LogResult logResult = LogResult.Success;
                // For example, owner LOGDB and prefix X_ give the call target LOGDB.X_GetFarmData.
                String procedureName = aOwner + "." + tableAccess.ObrotroLogPrefix + "GetFarmData";

                OracleParameter dbTypeParameter;
                OracleParameter schemaVersionParameter;
                OracleParameter farmNameParameter;
                // With CommandType.StoredProcedure the command text is the procedure name itself,
                // not a SQL statement.
                DbCommand dbCommand = this.CreateCommand(procedureName);

                // The call joins the current transaction like the listing query.
                dbCommand.Transaction = this.GetTransaction();
                dbCommand.CommandType = CommandType.StoredProcedure;

                // The three output parameter names must equal those in the GetFarmData body that
                // OnInitializeFirstTable generates: DatabaseType, SchemaVersion and FarmName.
                dbTypeParameter = new OracleParameter(
                    "DatabaseType",
                    OracleType.Int32);
                // All three parameters are output only; the procedure takes no input.
                dbTypeParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(dbTypeParameter);

                schemaVersionParameter = new OracleParameter(
                    "SchemaVersion",
                    OracleType.Int32);
                schemaVersionParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(schemaVersionParameter);

                // The output size is 1024, so a farm name longer than that cannot be returned in
                // full through this parameter.
                farmNameParameter = new OracleParameter(
                    "FarmName",
                    OracleType.NVarChar,
                    1024);
                farmNameParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(farmNameParameter);

                // A failing call for one owner only records ErrorMessage and moves on to the next
                // owner. A later successful match still returns Success.
                try
                {
                    // The catch below sets the same ExecuteStoredProcedureFailed value, so both
                    // failure paths look alike to the check that follows.
                    logResult = DatabaseConnection.ExecuteNonQueryCommand(dbCommand, LogResult.ExecuteStoredProcedureFailed, ref ErrorMessage);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("GetOwnerName: " + ex.ToString());
                    ErrorMessage = ex.Message;
                    logResult = LogResult.ExecuteStoredProcedureFailed;
                }

                // The parameter objects are held in local variables and are read after the command
                // is disposed.
                dbCommand.Dispose();

                // Output values are read only after a successful call; a failed owner is skipped
                // without reading them.
                if (logResult == LogResult.Success)
                {
                    int dbType = (int)
                            dbTypeParameter.Value;
                    int schemaVersion =
                        (int)schemaVersionParameter.Value;
                    String name = (String)
                            farmNameParameter.Value;

                    // The database-type check keeps procedures written for other database types
                    // from being taken for this farm. The name comparison ignores case.
                    if ((dbType == (int)DatabaseType.SQL_TYPE) && (farmName.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The first matching owner is returned, and later candidates are not
                        // called.
                        ownerName = aOwner;
                        return (LogResult.Success);
                    }
                }
            }

            // This is reached when no owner matched, when there are no candidates, or when the
            // lookup query itself failed. In each case the caller sees FarmNotConfigured.
            return (LogResult.FarmNotConfigured);
        }

        /// <summary>
        /// Fills mySchemaName and myIsOwner from GetOwnerName, using the farm name the caller
        /// passes.
        /// </summary>
        internal LogResult ReadSchemaName(TableAccess tableAccess, String farmName, ref String ErrorMessage)
        {
            // The schema name is cached for the life of the connection. A non-empty value skips
            // the owner lookup, and OnConnectionClosed clears the cache.
            if (mySchemaName != "")
            {
                return LogResult.Success;
            }
            // Receives the owner found by GetOwnerName and stays empty when none matches.
            String logDbSchemaName = "";
            LogResult logResult;

            // GetOwnerName writes the matching owner into logDbSchemaName and reports
            // FarmNotConfigured when none matches.
            logResult = this.GetOwnerName(tableAccess, farmName, ref logDbSchemaName, ref ErrorMessage);
            if (logResult != LogResult.Success)
            {
                // On failure nothing is cached, so the next call repeats the whole owner lookup.
                return (logResult);
            }
            // Once set, this value makes later calls return at the cache check above.
            mySchemaName = logDbSchemaName;
            // When the farm's schema is the connecting user's own schema, object names are used
            // unqualified; otherwise they are prefixed with the schema. See
            // GetObjectNameWithSchemaName.
            myIsOwner = logDbSchemaName.Equals(LogDatabaseConfiguration.UserId, StringComparison.InvariantCultureIgnoreCase);

            return LogResult.Success;
        }

        internal override void OnConnectionClosed()
        {
            // All cached state goes back to its constructor values, so the next connection repeats
            // the version check and the owner lookup.
            mySchemaName = "";
            myIsOwner = false;
            myOracleServerVersion = OracleServerVersion.ServerNotSupported;
        }

        /// <summary>
        /// The farm name always comes from the configuration, not from the caller.
        /// </summary>
        LogResult VerifyDatabaseAndFarm(TableAccess tableAccess, ref String ErrorMessage)
        {
            // This starts as Success but is overwritten by ReadSchemaName before it is returned.
            LogResult logResult = LogResult.Success;

            String farmName = LogDatabaseConfiguration.FarmName;

            // The server version is checked before the farm lookup, and it is checked again on
            // each call. An unsupported version returns DatabaseNotSupported without looking for
            // the farm.
            this.myOracleServerVersion = GetServerVersion(ref ErrorMessage);
            // The field is set before the check, so even a rejected connection records its version
            // result.
            if (this.myOracleServerVersion == OracleServerVersion.ServerNotSupported)
            {
                return (LogResult.DatabaseNotSupported);
            }

            // With a cached schema this returns Success at once. Otherwise it runs the owner
            // lookup, and the callers below each handle a FarmNotConfigured result in their own
            // way.
            logResult = this.ReadSchemaName(tableAccess, farmName, ref ErrorMessage);
            return (logResult);
        }

        /// <summary>
        /// Serves as a connectivity check that runs the full verification, including the version
        /// check and the owner lookup.
        /// </summary>
        internal override LogResult OnTestConnection(TableAccess tableAccess, ref String ErrorMessage)
        {
            // The message is cleared before verification fills it.
            ErrorMessage = "";
            LogResult logResult = VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
            // A reachable, supported server with no farm set up yet still counts as a working
            // connection for the test. Every other failure is passed through unchanged.
            if (logResult == LogResult.FarmNotConfigured)
            {
                return (LogResult.Success);
            }
            return (logResult);
        }

        /// <summary>
        /// Only verification runs here. A missing farm is returned as FarmNotConfigured, unlike in
        /// OnTestConnection.
        /// </summary>
        internal override LogResult OnClearLog(TableAccess tableAccess, ref String ErrorMessage)
        {
            ErrorMessage = "";
            // The verification result is passed back unchanged.
            return VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
        }


        /// <summary>
        /// Sets up what the log tables rely on: a verified server, the farm's GetFarmData
        /// procedure, and the package declaring CursorType.
        /// </summary>
        internal override LogResult OnInitializeFirstTable(TableAccess tableAccess, ref String ErrorMessage)
        {
            // The message is cleared before verification.
            ErrorMessage = "";
            // The owner flag is reset before verification so that a value left from earlier state
            // cannot affect name qualification during setup.
            myIsOwner = false;

            // The outcome decides the path: an existing farm ends setup, a missing farm triggers
            // creation, and anything else is returned.
            LogResult logResult = VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
            switch (logResult)
            {
                case LogResult.Success:
                    // An already-configured farm returns here directly, so the package check below
                    // runs only after the farm procedure has been newly found or created.
                    return (LogResult.Success);

                // With no farm configured, the GetFarmData procedure is created in the connecting
                // user's schema. The method then falls through to create the cursor package if
                // that package is missing.
                case LogResult.FarmNotConfigured:
                    {
                        // For example, the prefix X_ names the procedure X_GetFarmData, the name
                        // GetOwnerName later searches for.
                        String procedureName = tableAccess.ObrotroLogPrefix + "GetFarmData";
                        // This header comment is handed to FindOrCreateProcedure together with the
                        // procedure body.
                        String headerComment = "-- returns the farm name and the schema version";
                        // The body hard-codes the three outputs. DatabaseType becomes the integer
                        // value of DatabaseType.SQL_TYPE, which GetOwnerName requires;
                        // SchemaVersion is 1; and FarmName is the configured farm name quoted for
                        // PL/SQL. For example, a farm named O'Hara Farm is written as 'O''Hara
                        // Farm'.
                        String bodyCode =
                            "(\n" +
                            "DatabaseType  out integer, \n" +
                            "SchemaVersion  out integer, \n" +
                            "FarmName  out varchar2 \n" +
                            ") \n" +
                            "AS \n" +
                            "begin \n" +
                            ("    DatabaseType := " + ((int)(DatabaseType.SQL_TYPE)).ToString() + "; \n") +
                            "    SchemaVersion := 1; \n" +
                            "    FarmName := '" + EscapeSqlLiteral(LogDatabaseConfiguration.FarmName) + "'; \n" +
                            "end; \n";
                        // A non-success result from finding or creating the procedure ends setup
                        // with that result.
                        logResult = FindOrCreateProcedure(procedureName, headerComment, bodyCode, ref ErrorMessage);
                        if (logResult != LogResult.Success)
                        {
                            return (logResult);
                        }
                        // The procedure was just created by the connecting user, so names are
                        // unqualified until ReadSchemaName sets the schema and recomputes this
                        // flag from the user id.
                        myIsOwner = true;

                        // Verification left mySchemaName empty, so this runs the owner lookup
                        // again, now with the new procedure among the candidates.
                        logResult = ReadSchemaName(tableAccess, LogDatabaseConfiguration.FarmName, ref ErrorMessage);
                        if (logResult != LogResult.Success)
                        {
                            return (logResult);
                        }
                    }
                    // The package declares CursorType, the REF CURSOR type that every query
                    // procedure's p_cursor parameter refers to. It must therefore exist before
                    // those procedures compile.
                    String packageName = tableAccess.ObrotroLogPrefix + "PACKAGE";
                    // By this point ReadSchemaName has succeeded, so FindObject searches the
                    // farm's schema for the package.
                    if (FindObject(packageName, "PACKAGE", ref ErrorMessage) == false)
                    {
                        // The package name is not schema-qualified, so it is created in the
                        // connecting user's schema.
                        String sqlCommandText = "CREATE PACKAGE " + packageName + " \n" +
                                                 " AS \n" +
                                                 " TYPE CursorType IS REF CURSOR;" +
                                                 "\nEND;";

                        // CreatePackageFailed is passed as the result this step reports when it
                        // fails.
                        logResult = this.ExecuteNonQueryCommand(sqlCommandText,
                                                                LogResult.CreatePackageFailed,
                                                                ref ErrorMessage);
                        if (logResult != LogResult.Success)
                        {
                            return (logResult);
                        }
                    }

                    // Both branches of the package check end here once the package exists or has
                    // been created.
                    return (LogResult.Success);

                // Other outcomes, such as DatabaseNotSupported, are returned without creating
                // anything.
                default:
                    return (logResult);
            }
        }

        /// <summary>
        /// Builds the query that reads back the identity value assigned by the insert trigger that
        /// OnTableCreated creates.
        /// </summary>
        internal override String GetRefreshCommandString(String shortTableName)
        {
            String commandText = "SELECT ";
            // This returns the identity value most recently drawn by this session, which is the
            // one the insert trigger just assigned. The sequence name is schema-qualified in the
            // same way as the table names.
            commandText += GetObjectNameWithSchemaName(shortTableName) + "_SEQ.currval from dual";
            // For example, the short name X_LogEntry with schema LOGDB and a different connecting
            // user gives "SELECT LOGDB.X_LogEntry_SEQ.currval from dual".
            return (commandText);
        }

        internal override LogResult OnTableCreated(TableAccess tableAccess, ref String ErrorMessage)
        {
            // The message is cleared before the first step.
            ErrorMessage = "";
            LogResult logResult;
            String commandText;
            // Steps run in order: create the sequence, draw its first value, then create the
            // trigger. The first step that fails ends the method with that step's LogResult, and
            // the later objects are not created.
            String tableName = tableAccess.GetTableName();
            // The short name prefixes the sequence and trigger names, while the full table name is
            // the one the trigger is attached to.
            String shortTableName = tableAccess.GetShortTableName();
            // The identity column is the column the trigger fills on each insert.
            String recordIdColumnName = tableAccess.GetIdentityColumnName();

            // The sequence starts at 1 with no upper bound. Its name is the short table name plus
            // "_SEQ", and GetRefreshCommandString and the trigger below both depend on that same
            // suffix.
            commandText = "CREATE SEQUENCE " + shortTableName +
                          "_SEQ minvalue 1 start with 1 increment by 1 nomaxvalue";
            // CreateSequenceFailed is the result this step reports when it fails.
            logResult = this.ExecuteNonQueryCommand(
                commandText,
                LogResult.CreateSequenceFailed,
                ref ErrorMessage);
            if (logResult != LogResult.Success)
            {
                return (logResult);
            }

            // Drawing nextval once in this session makes currval defined. Oracle raises an error
            // on currval before the first nextval in a session, and GetRefreshCommandString reads
            // currval.
            commandText = "SELECT " + shortTableName + "_SEQ.nextval from dual";
            // CreateSequenceFailed is reused here, so a caller cannot tell a creation failure from
            // a failed first draw by the result alone.
            logResult = this.ExecuteNonQueryCommand(
                    commandText, LogResult.CreateSequenceFailed, ref ErrorMessage);
            if (logResult != LogResult.Success)
            {
                return (logResult);
            }

            // For example, short name X_LogEntry and identity column LogEntry_RecordID give
            // trigger X_LogEntry_TRIG. Before each row is inserted, it sets :new.LogEntry_RecordID
            // from X_LogEntry_SEQ.nextval, replacing any value the INSERT supplied.
            commandText =
                    "CREATE TRIGGER " + shortTableName +
                    "_TRIG \n" +
                    "    before insert on " + tableName +
                    " \n" +
                    "    for each row \n" +
                    "    begin \n" +
                    "        select " + shortTableName + "_SEQ.nextval into :new." + recordIdColumnName + " from dual; \n" +
                    "    end; \n";

            // The trigger step's result is the method's result, and CreateTriggerFailed marks its
            // failure.
            logResult = this.ExecuteNonQueryCommand(commandText, LogResult.CreateTriggerFailed, ref ErrorMessage);
            return (logResult);
        }

        /// <summary>
        /// Each overload passes its arguments unchanged to the matching OracleTableColumn
        /// constructor, so the columns GetInsertCommand later reads are the Oracle variant.
        /// </summary>
        internal override TableColumn CreateTableColumn(string name, DbType datatype)
        {
            return new OracleTableColumn(name, datatype);
        }
        /// <summary>
        /// Same as above, with a data size passed through unchanged.
        /// </summary>
        internal override TableColumn CreateTableColumn(string name, DbType datatype, int datasize)
        {
            return new OracleTableColumn(name, datatype, datasize);
        }

        /// <summary>
        /// Same as above, passing the nullability flag through unchanged.
        /// </summary>
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed)
        {
            return new OracleTableColumn(name, datatype, isNullAllowed);
        }

        /// <summary>
        /// Same as above, with both the nullability flag and the DatatypeSpecifier passed through.
        /// </summary>
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
        {
            return new OracleTableColumn(name, datatype, isNullAllowed, specifier);
        }
    }
}
