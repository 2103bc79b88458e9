/*
 * Supplies the SQL Server side of the log database layer. It creates SqlClient connections,
 * commands and data adapters, and it emits the T-SQL text of stored procedures that query and
 * update the LogEntry, Object and ReferenceList tables, with every table name built from a
 * caller-supplied prefix. Before the connection is used, VerifyDatabaseAndFarm reads the server
 * version and then looks for the prefix+GetFarmData procedure, to learn which schema owns the log
 * objects and whether they belong to the configured farm. The detected version and schema are kept
 * in fields until OnConnectionClosed clears them, and they steer later object lookups and name
 * qualification. Most query procedures come in two forms, chosen per call by
 * IsPSEAndIMAFixAvailable: V1 takes dates as text and returns them as text, while V2 uses DATETIME
 * on both sides.
 */
namespace SolreLor
{
    using System;
    using System.Data.SqlClient;    // Part of .NET - Classes to help create and manage SQL database connections.
    using System.Data;
    using System.Data.Common;
    using System.Collections;       // Part of .NET framework - ArrayList ..
    using System.Diagnostics;
    
    using System.Text;

    /// <summary>
    /// Specializes DatabaseConnection for SQL Server by overriding its factory, procedure-text and
    /// lifecycle methods; every command it builds runs on the single connection exposed through the
    /// implicit SqlConnection operator.
    /// </summary>
    internal class SqlDatabaseConnection : DatabaseConnection
    {
        // The name of the schame containing the DB-tables and stored procedures for the current farm
        private string mySchemaName;
        // Has the schemaname in the database been verified yet?
        private bool   mySchemaNameVerified;
        /// <summary>
        /// Server version found by GetServerVersion, and ServerNotSupported until
        /// VerifyDatabaseAndFarm runs. FindObject, GetSchemaName and GetObjectNameWithSchemaName
        /// branch on it, so calling them before verification takes their non-2005 path and leaves
        /// names unqualified.
        /// </summary>
        private SqlServerVersion mySqlServerVersion;

        /// <summary>
        /// Starts with no schema, no verification and an unsupported version, which is the same
        /// state OnConnectionClosed restores. A new instance and a closed connection therefore both
        /// force full version detection and schema lookup before the schema is trusted.
        /// </summary>
        internal SqlDatabaseConnection()
        {
            mySchemaName            = "";
            mySchemaNameVerified    = false;
            mySqlServerVersion      = SqlServerVersion.ServerNotSupported;
        }

        // Creates the SQL-specific connection 
        internal override DbConnection CreateDbConnection(string ConnectionString)
        {
            // The implicit operator below casts myDbConnection to SqlConnection, which only
            // succeeds when that field holds a connection of the kind created here.
            return new SqlConnection(ConnectionString);
        }

        // This cast operator must be defined to be able to use the DatabaseConnection polymorphically in SQL-specific classes 
        static public implicit operator SqlConnection(SqlDatabaseConnection DatabaseConnection)
        {
            // This is a plain cast: a null myDbConnection gives a null result, and any other
            // DbConnection type throws InvalidCastException. Every factory method in this class
            // reaches the connection through this conversion, written as (SqlConnection)this.
            return (SqlConnection)DatabaseConnection.myDbConnection;
        }
        // Create an SQL-specific dataadapter
        internal override DbDataAdapter CreateDataAdapter(string CommandText, RowUpdatedEventHandler HandleRowUpdated)
        {
            // The adapter is bound to the same SqlConnection as every command made by this class.
            SqlDataAdapter dataAdapter = new SqlDataAdapter(CommandText, (SqlConnection)this);
            // SqlDataAdapter.RowUpdated only accepts SqlRowUpdatedEventHandler, so the generic
            // handler is wrapped in one. SqlRowUpdatedEventArgs derives from RowUpdatedEventArgs,
            // so the handler receives the SQL-specific arguments through their base type. A null
            // handler leaves the event without a subscriber.
            if (HandleRowUpdated != null)
                dataAdapter.RowUpdated += new SqlRowUpdatedEventHandler(HandleRowUpdated);
            return dataAdapter;
        }
        // Create an SQL-specific dataadapter
        internal override DbDataAdapter CreateDataAdapter(string CommandText)
        {
            // Same as the overload above, without a RowUpdated subscription.
            return new SqlDataAdapter(CommandText, (SqlConnection)this);
        }
        // create an SQL-specific command
        internal override DbCommand CreateCommand(string CommandText)
        {
            // Returns a bare SqlCommand with no transaction and no parameters. Callers such as
            // FindObject and GetServerVersion attach GetTransaction() and any parameters
            // themselves.
            return new SqlCommand(CommandText, (SqlConnection)this);
        }
        // create an SQL-specific command
        internal override DatabaseCommand CreateDatabaseCommand(string CommandText)
        {
            // Unlike CreateCommand, this wraps the command in SqlDbCommand, the DatabaseCommand
            // form that GetInsertCommand fills with one parameter per TableColumn.
            return new SqlDbCommand(CommandText, (SqlConnection)this);
        }

        /// <summary>
        /// Builds the parameter list and body of a procedure that sets ObjectUid on one Object row.
        /// The text begins at the parameter list, so whoever uses it must put the procedure header
        /// in front.
        /// </summary>
        internal override string GetProcedureCodeFor_UpdateObjUid(string ObrotroLogPrefix)
        {
            // The UPDATE joins LogEntry to Object on record id and site, and it changes the row
            // only while the owning log entry still has Unconfirmed status. That status is written
            // into the text as an integer literal when the text is generated, so renumbering
            // LogEntryStatus has no effect on a procedure already created in the database.
            return ("   @ObjectUid_Value NVARCHAR(1024), \n" + "   @Object_RecordID_Value INTEGER, \n" + "   @SiteId_Value INTEGER \n" + "AS   \n" + "UPDATE    " + ObrotroLogPrefix + "Object SET ObjectUid=@ObjectUid_Value \n" + "   FROM   " + ObrotroLogPrefix + "LogEntry L, " + ObrotroLogPrefix + "Object O \n" + "   WHERE (O.Object_RecordID=@Object_RecordID_Value) AND \n" + "         (O.SiteId=@SiteId_Value) AND \n" + "         (L.LogEntry_RecordID = O.LogEntry_RecordID) AND \n" + "         (L.SiteId = O.SiteId) AND \n" + "         (L.Status = " + ((int)LogEntryStatus.Unconfirmed).ToString() + ")");
        }
        /// <summary>
        /// Builds the body of a procedure that sets the Status of one LogEntry row, identified by
        /// its record id and site.
        /// </summary>
        internal override string GetProcedureCodeFor_UpdateStatus(string ObrotroLogPrefix)
        {
            // The WHERE clause also requires the current status to be Unconfirmed. Once a row has
            // moved to another status, a second call matches zero rows and changes nothing. As
            // above, the Unconfirmed value is fixed in the text as a literal.
            return ("   @Status_Value INTEGER, \n" + "   @LogEntry_RecordID_Value INTEGER, \n" + "   @SiteId_Value INTEGER \n" + "AS   \n" + "UPDATE " + ObrotroLogPrefix + "LogEntry SET Status=@Status_Value \n" + "   WHERE (LogEntry_RecordID=@LogEntry_RecordID_Value) AND \n" + "         (SiteId=@SiteId_Value) AND \n" + "         (" + ObrotroLogPrefix + "LogEntry.Status = " + ((int)LogEntryStatus.Unconfirmed).ToString() + ")");
        }

        internal override string GetProcedureCodeFor_GetLogEntries(String ObrotroLogPrefix)
        {
            // The test runs on every call, so each procedure text reflects the answer at the
            // moment it is generated.
            if (IsPSEAndIMAFixAvailable())
            {
                // V2 form: dates are passed in and returned as DATETIME.
                return GetProcedureCodeFor_GetLogEntriesV2(ObrotroLogPrefix);
            }
            else //use original
            {
                // V1 form: dates are passed in as VARCHAR(40) and returned as nvarchar text.
                return GetProcedureCodeFor_GetLogEntriesV1(ObrotroLogPrefix);
            }           
        }

        /// <summary>
        /// Log entry query in which dates travel as text in both directions; it returns one row per
        /// matching LogEntry.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogEntriesV1 (String ObrotroLogPrefix)
        {
            // Writes to the trace listeners which variant was generated, so the choice made by the
            // dispatcher can be seen in diagnostics.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogEntriesV1 called");
            // Input dates are parsed with CONVERT style 11, yy/mm/dd. A NULL begin becomes
            // CONVERT(DATETIME,0), the base date of the DATETIME type, and a NULL end becomes two
            // days past the current UTC time. A NULL or blank user name becomes '%', which matches
            // every user through LIKE. Both date bounds are strict, so an entry stamped exactly at
            // a bound is left out. DateTime is returned as style 20 text, yyyy-mm-dd hh:mi:ss.
            // Only events equal to one of the four @LogEvent values match, and a NULL among them
            // matches nothing.
            return
            (
                "   @DateTimeBegin VARCHAR(40),   \n" +
                "   @DateTimeEnd VARCHAR(40),   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @LogEvent1 INTEGER,  @LogEvent2 INTEGER,  @LogEvent3 INTEGER,  @LogEvent4 INTEGER  \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "DECLARE @iDateTimeBegin DATETIME \n" +
                "DECLARE @iDateTimeEnd DATETIME \n" +
                // In order to avoid problems with different display format for datetimes but still
                // using the correct time we have to set a DateTime-value in parameter iDateTimeBegin/iDateTimeEnd
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = convert(DATETIME,@DateTimeBegin,11)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = convert(DATETIME,@DateTimeEnd,11)   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @UserName = '%'   \n" +
                "END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       CONVERT(nvarchar(40)," + ObrotroLogPrefix + "LogEntry.DateTime,20),                       -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status  \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "WHERE ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd)) AND   \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND (" + ObrotroLogPrefix + "LogEntry.LogEvent in (@LogEvent1,@LogEvent2,@LogEvent3,@LogEvent4))  \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
            );
        }

        /// <summary>
        /// Log entry query with DATETIME parameters and a DATETIME result column. Apart from the
        /// types, it filters and orders exactly like the V1 text.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogEntriesV2 (String ObrotroLogPrefix)
        {
            // Trace record of the variant chosen, matching the V1 trace line.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogEntriesV2 called");
            // NULL defaults are written straight back into the parameters, so no @iDateTime copies
            // are needed. The same strict bounds, '%' user default and four-value event list
            // apply. Because DateTime comes back as a DATETIME, code reading this result must not
            // expect the style-20 string that V1 returns.
            return
            (
                "   @DateTimeBegin DATETIME,   \n" +
                "   @DateTimeEnd DATETIME,   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @LogEvent1 INTEGER,  @LogEvent2 INTEGER,  @LogEvent3 INTEGER,  @LogEvent4 INTEGER  \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @DateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @DateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @UserName = '%'   \n" +
                "END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.DateTime,                      -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status  \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "WHERE ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd)) AND   \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND (" + ObrotroLogPrefix + "LogEntry.LogEvent in (@LogEvent1,@LogEvent2,@LogEvent3,@LogEvent4))  \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
            );
        }

        /// <summary>
        /// Chooses between the text-date and DATETIME forms of the object query, using the same
        /// test as GetProcedureCodeFor_GetLogEntries.
        /// </summary>
        internal override string GetProcedureCodeFor_GetLogObjects(String ObrotroLogPrefix)
        {
            // Evaluated independently of the other dispatchers, so each procedure follows the
            // answer at the time its own text is built.
            if (IsPSEAndIMAFixAvailable())
            {
                return GetProcedureCodeFor_GetLogObjectsV2(ObrotroLogPrefix);
            }
            else //use old one
            {
                return GetProcedureCodeFor_GetLogObjectsV1(ObrotroLogPrefix);
            }
        }

        /// <summary>
        /// Object query with dates as text. Each result row pairs one log entry with one of its
        /// Object rows, ordered by time, site and entry id.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogObjectsV1(String ObrotroLogPrefix)
        {
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogObjectsV1 called");
            // An @ObjectType of NULL or -1 widens the type filter to 0..99999, so types outside
            // that range are never returned. Any other value narrows both bounds to itself: a type
            // of 7 gives 7 <= ObjectType <= 7. A blank @ObjectName becomes '%'; any other value is
            // used as a LIKE pattern, so wildcards pass through. Objects that have any
            // ReferenceList row are excluded by the NOT IN subquery. DATALENGTH(PropertyList)
            // returns the value's byte count in the column just before the value itself.
            return
            (
                "   @DateTimeBegin VARCHAR(40),   \n" +
                "   @DateTimeEnd VARCHAR(40),   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @ObjectType INTEGER,   \n" +
                "   @ObjectName  NVARCHAR(1024)  \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "DECLARE @iDateTimeBegin DATETIME \n" +
                "DECLARE @iDateTimeEnd DATETIME \n" +
                // In order to avoid problems with different display format for datetimes but still
                // using the correct time we have to set a DateTime-value in parameter iDateTimeBegin/iDateTimeEnd
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = convert(DATETIME,@DateTimeBegin,11)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = convert(DATETIME,@DateTimeEnd,11)   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @UserName = '%'   \n" +
                "END   \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)  \n" +
                "BEGIN   \n" +
                "      SET @ObjectType1 = 0   \n" +
                "      SET @ObjectType2 = 99999   \n" +
                "END   \n" +
                "ELSE BEGIN   \n" +
                "      SET @ObjectType1 = @ObjectType   \n" +
                "      SET @ObjectType2 = @ObjectType   \n" +
                "END   \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @ObjectName = '%'   \n" +
                "END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       CONVERT(nvarchar(40)," + ObrotroLogPrefix + "LogEntry.DateTime,20),                       -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status,   \n" +
                "       " + ObrotroLogPrefix + "Object.Object_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "Object.SequenceID,   \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectType,                      -- filter   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectName,  \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "Object.PropertyList), \n" +
                "       " + ObrotroLogPrefix + "Object.PropertyList, \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskFormatResId  \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND   \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId   \n" +
                "WHERE  ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd)) AND   \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND   \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) AND  \n" +
                "      (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)   \n" +
                "AND " + ObrotroLogPrefix + "Object.Object_RecordID NOT IN ( SELECT   " + ObrotroLogPrefix + "ReferenceList.Object_RecordID FROM " + ObrotroLogPrefix + "ReferenceList) \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
            );
        }
        /// <summary>
        /// Same object query as V1, but with DATETIME dates in and out.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogObjectsV2(String ObrotroLogPrefix)
        {
            // Trace record of the V2 choice.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogObjectsV2 called");
            // The filters, the exclusion of objects that have references, and the ordering are the
            // same as in V1. Only the date parameters, which are defaulted in place, and the
            // DateTime result column differ in type.
            return
            (
                "   @DateTimeBegin DATETIME,   \n" +
                "   @DateTimeEnd DATETIME,   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @ObjectType INTEGER,   \n" +
                "   @ObjectName  NVARCHAR(1024)  \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @DateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @DateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @UserName = '%'   \n" +
                "END   \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)  \n" +
                "BEGIN   \n" +
                "      SET @ObjectType1 = 0   \n" +
                "      SET @ObjectType2 = 99999   \n" +
                "END   \n" +
                "ELSE BEGIN   \n" +
                "      SET @ObjectType1 = @ObjectType   \n" +
                "      SET @ObjectType2 = @ObjectType   \n" +
                "END   \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')   \n" +
                "BEGIN   \n" +
                "   SET @ObjectName = '%'   \n" +
                "END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.DateTime,                      -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status,   \n" +
                "       " + ObrotroLogPrefix + "Object.Object_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "Object.SequenceID,   \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectType,                      -- filter   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectName,  \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "Object.PropertyList), \n" +
                "       " + ObrotroLogPrefix + "Object.PropertyList, \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskFormatResId  \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND   \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId   \n" +
                "WHERE  ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd)) AND   \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND   \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) AND  \n" +
                "      (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)   \n" +
                "AND " + ObrotroLogPrefix + "Object.Object_RecordID NOT IN ( SELECT   " + ObrotroLogPrefix + "ReferenceList.Object_RecordID FROM " + ObrotroLogPrefix + "ReferenceList) \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
            );
        }

        /// <summary>
        /// Chooses the reference query variant by the same test as the other dispatchers.
        /// </summary>
        internal override string GetProcedureCodeFor_GetLogRefs(String ObrotroLogPrefix)
        {
            if (IsPSEAndIMAFixAvailable())
            {
                return GetProcedureCodeFor_GetLogRefsV2(ObrotroLogPrefix);
            }
            else //use old one
            {
                return GetProcedureCodeFor_GetLogRefsV1(ObrotroLogPrefix);
            }
        }

        /// <summary>
        /// Reference query with dates as text. It returns one row for each ReferenceList entry of a
        /// matching object, with the log entry and object columns repeated on each row.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogRefsV1(String ObrotroLogPrefix)
        {
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogRefsV1 called");
            // A row passes the type filter when either the reference's own ObjectType or its
            // object's ObjectType lies in the range. A non-blank @ObjectName is also wrapped as
            // '%' + TAB + name + TAB + '%' for the ObjectNamesAdded and ObjectNamesRemoved lists.
            // Searching 'Srv1' therefore matches a list containing TAB Srv1 TAB but not one
            // containing only TAB Srv10 TAB. The object's own name is still matched with the plain
            // pattern. When the name is blank, both patterns are '%'.
            return
             (
                "   @DateTimeBegin VARCHAR(40),   \n" +
                "   @DateTimeEnd VARCHAR(40),   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @ObjectType INTEGER, \n" +
                "   @ObjectName NVARCHAR(1024) \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "DECLARE @ReferenceObjectName NVARCHAR(1024)   \n" +
                "DECLARE @iDateTimeBegin DATETIME \n" +
                "DECLARE @iDateTimeEnd DATETIME \n" +
                // In order to avoid problems with different display format for datetimes but still
                // using the correct time we have to set a DateTime-value in parameter iDateTimeBegin/iDateTimeEnd
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = convert(DATETIME,@DateTimeBegin,11)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = convert(DATETIME,@DateTimeEnd,11)   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "   BEGIN   \n" +
                "      SET @UserName = '%'   \n" +
                "   END   \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')   \n" +
                "   BEGIN   \n" +
                "      SET @ObjectName = '%'   \n" +
                "      SET @ReferenceObjectName = @ObjectName   \n" +
                "   END \n" +
				"ELSE \n" +
                "   BEGIN   \n" +
                "      SET @ReferenceObjectName = '%' + char(9) + @ObjectName + char(9) + '%'  \n" +
                "   END \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)  \n" +
                "   BEGIN   \n" +
                "      SET @ObjectType1 = 0   \n" +
                "      SET @ObjectType2 = 99999   \n" +
                "   END   \n" +
                "ELSE \n" +
                "   BEGIN   \n" +
                "      SET @ObjectType1 = @ObjectType   \n" +
                "      SET @ObjectType2 = @ObjectType   \n" +
                "   END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       CONVERT(nvarchar(40)," + ObrotroLogPrefix + "LogEntry.DateTime,20),                       -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status,   \n" +
                "       " + ObrotroLogPrefix + "Object.Object_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "Object.SequenceID,   \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectName, \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "Object.PropertyList), \n" +
                "       " + ObrotroLogPrefix + "Object.PropertyList, \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskFormatResId,   \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ReferenceList_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ObjectType,                -- filter \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.SequenceID \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND   \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId   \n" +
                "     INNER JOIN  " + ObrotroLogPrefix + "ReferenceList ON " + ObrotroLogPrefix + "Object.Object_RecordID = " + ObrotroLogPrefix + "ReferenceList.Object_RecordID AND   \n" +
                "                 " + ObrotroLogPrefix + "Object.SiteId = " + ObrotroLogPrefix + "ReferenceList.SiteId   \n" +
                " \n" +
                "WHERE \n" +
                "   ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd) ) \n" +
                "   AND \n" +
                "   (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) \n" +
                "   AND \n" +
                "   (  ((" + ObrotroLogPrefix + "ReferenceList.ObjectType >= @ObjectType1) AND  (" + ObrotroLogPrefix + "ReferenceList.ObjectType <= @ObjectType2)) \n" +
                "      OR \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) \n" +
                "   ) \n" +
                "   AND \n" +
                "   (  (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName) \n" +
                "      OR \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded LIKE @ReferenceObjectName) \n" +
                "      OR \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved LIKE @ReferenceObjectName) \n" +
                "   ) \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
             );
        }

        /// <summary>
        /// Reference query with DATETIME dates in and out; the joins and filters are the same as in
        /// V1.
        /// </summary>
        internal string GetProcedureCodeFor_GetLogRefsV2(String ObrotroLogPrefix)
        {
            // Trace record of the V2 choice.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetLogRefsV2 called");
            // Dates are defaulted in the parameters themselves, with the base DATETIME date and
            // UTC now plus two days. The tab-wrapped reference pattern, the either-type range test
            // and the ordering are identical to V1.
            return
              (
                "   @DateTimeBegin DATETIME,   \n" +
                "   @DateTimeEnd DATETIME,   \n" +
                "   @UserName  NVARCHAR(1024),   \n" +
                "   @ObjectType INTEGER, \n" +
                "   @ObjectName NVARCHAR(1024) \n" +
                "AS   \n" +
                "DECLARE @ObjectType1 INTEGER   \n" +
                "DECLARE @ObjectType2 INTEGER   \n" +
                "DECLARE @ReferenceObjectName NVARCHAR(1024)   \n" +
                "IF @DateTimeBegin IS NULL   \n" +
                "   BEGIN   \n" +
                "      SET @DateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "   END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "   BEGIN   \n" +
                "      SET @DateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "   END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')   \n" +
                "   BEGIN   \n" +
                "      SET @UserName = '%'   \n" +
                "   END   \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')   \n" +
                "   BEGIN   \n" +
                "      SET @ObjectName = '%'   \n" +
                "      SET @ReferenceObjectName = @ObjectName   \n" +
                "   END \n" +
                "ELSE \n" +
                "   BEGIN   \n" +
                "      SET @ReferenceObjectName = '%' + char(9) + @ObjectName + char(9) + '%'  \n" +
                "   END \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)  \n" +
                "   BEGIN   \n" +
                "      SET @ObjectType1 = 0   \n" +
                "      SET @ObjectType2 = 99999   \n" +
                "   END   \n" +
                "ELSE \n" +
                "   BEGIN   \n" +
                "      SET @ObjectType1 = @ObjectType   \n" +
                "      SET @ObjectType2 = @ObjectType   \n" +
                "   END   \n" +
                "SELECT " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.SiteId,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogEvent,   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.DateTime,                      -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.LogonUserName,                 -- filter   \n" +
                "       " + ObrotroLogPrefix + "LogEntry.Status,   \n" +
                "       " + ObrotroLogPrefix + "Object.Object_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "Object.SequenceID,   \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectType,   \n" +
                "       " + ObrotroLogPrefix + "Object.ObjectName, \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "Object.PropertyList), \n" +
                "       " + ObrotroLogPrefix + "Object.PropertyList, \n" +
                "       " + ObrotroLogPrefix + "Object.AdminTaskFormatResId,   \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ReferenceList_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ObjectType,                -- filter \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.SequenceID \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry   \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND   \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId   \n" +
                "     INNER JOIN  " + ObrotroLogPrefix + "ReferenceList ON " + ObrotroLogPrefix + "Object.Object_RecordID = " + ObrotroLogPrefix + "ReferenceList.Object_RecordID AND   \n" +
                "                 " + ObrotroLogPrefix + "Object.SiteId = " + ObrotroLogPrefix + "ReferenceList.SiteId   \n" +
                " \n" +
                "WHERE \n" +
                "   ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd) ) \n" +
                "   AND \n" +
                "   (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) \n" +
                "   AND \n" +
                "   (  ((" + ObrotroLogPrefix + "ReferenceList.ObjectType >= @ObjectType1) AND  (" + ObrotroLogPrefix + "ReferenceList.ObjectType <= @ObjectType2)) \n" +
                "      OR \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) \n" +
                "   ) \n" +
                "   AND \n" +
                "   (  (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName) \n" +
                "      OR \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded LIKE @ReferenceObjectName) \n" +
                "      OR \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved LIKE @ReferenceObjectName) \n" +
                "   ) \n" +
                "ORDER BY " + ObrotroLogPrefix + "LogEntry.DateTime,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.SiteId,  \n" +
                "         " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID \n"
             );
        }

        // GetRefsByKeys retrieves all referenceList-items for a specific Object.
        // Parameter 1: SiteId of the specific Object.
        // Parameter 2: Object_RecordID of the specific Object. 
        internal override string GetProcedureCodeFor_GetRefsByKeys(String ObrotroLogPrefix)
        {
            // Site and object id select the rows directly, with no date, user or type filter. Each
            // of the two names lists is preceded by its DATALENGTH, and the rows come back in
            // ascending ReferenceList_RecordID order.
            return
            (
                "   @SearchSiteID INTEGER, \n" +
                "   @SearchObjectRecordID INTEGER \n" +
                "AS   \n" +
                "SELECT \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ReferenceList_RecordID,   \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ObjectType,                -- filter \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded), \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded, \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.FormatResId_Added, \n" +
                "       DATALENGTH(" + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved), \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved, \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.FormatResId_Removed, \n" +
                "       " + ObrotroLogPrefix + "ReferenceList.SequenceID \n" +
                "FROM " + ObrotroLogPrefix + "ReferenceList \n" +
                "WHERE (" + ObrotroLogPrefix + "ReferenceList.SiteId = @SearchSiteID AND " + ObrotroLogPrefix + "ReferenceList.Object_RecordID = @SearchObjectRecordID) \n" +
                "ORDER BY " + ObrotroLogPrefix + "ReferenceList.ReferenceList_RecordID \n"
            );
        }

        //-------------------------new count procedure :
        internal override  string GetProcedureCodeFor_GetCounts(string ObrotroLogPrefix)
        {
            // Chooses the count procedure variant by the same test used for the entry, object and
            // reference queries.
            if (IsPSEAndIMAFixAvailable())
            {
                return GetProcedureCodeFor_GetCountsV2(ObrotroLogPrefix);
            }
            else //use old one
            {
                return GetProcedureCodeFor_GetCountsV1(ObrotroLogPrefix);
            }
        }
        /// <summary>
        /// Count procedure with text dates. It returns a single row of three integers: LECount,
        /// LOCount and LRCount, in that order.
        /// </summary>
        internal string GetProcedureCodeFor_GetCountsV1 (string ObrotroLogPrefix)
        {
            // Trace record of the V1 choice.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetCountsV1 called");
            // Dates, user name, type range and object name are defaulted as in the query
            // procedures, with text dates converted by style 11. LOCount is taken over the
            // LogEntry-Object join with the same exclusion of referenced objects as GetLogObjects.
            // LRCount is taken over the three-table join of GetLogRefs, with the either-type range
            // test. The final SELECT returns the three variables as one unnamed row, so readers
            // must address them by position.
            return
            (
                "   @DateTimeBegin VARCHAR(40),    \n" +
                "   @DateTimeEnd VARCHAR(40),    \n" +
                "   @UserName  NVARCHAR(1024),    \n" +
                "   @LogEvent1 INTEGER,  @LogEvent2 INTEGER,  @LogEvent3 INTEGER,  @LogEvent4 INTEGER, \n" +
                "	@ObjectType INTEGER, \n" +
                "	@ObjectName NVARCHAR(1024) \n" +
                "AS    \n" +
                "DECLARE @LECount INTEGER, @LOCount INTEGER, @LRCount INTEGER \n" +
                "SET @LECount = 0 -- Otherwise returns DBNull\n" +
                "SET @LOCount = 0 -- Otherwise returns DBNull\n" +
                "SET @LRCount = 0 -- Otherwise returns DBNull\n" +
                "DECLARE @ObjectType1 INTEGER    \n" +
                "DECLARE @ObjectType2 INTEGER    \n" +
                "DECLARE @iDateTimeBegin DATETIME \n" +
                "DECLARE @iDateTimeEnd DATETIME \n" +
                // In order to avoid problems with different display format for datetimes but still
                // using the correct time we have to set a DateTime-value in parameter iDateTimeBegin/iDateTimeEnd
                "IF @DateTimeBegin IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = CONVERT(DATETIME,0)   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeBegin = convert(DATETIME,@DateTimeBegin,11)   \n" +
                "END   \n" +
                "IF @DateTimeEnd IS NULL   \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = DATEADD(day,2,GETUTCDATE())   \n" +
                "END   \n" +
                "ELSE \n" +
                "BEGIN   \n" +
                "   SET @iDateTimeEnd = convert(DATETIME,@DateTimeEnd,11)   \n" +
                "END   \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')    \n" +
                "BEGIN    \n" +
                "   SET @UserName = '%'    \n" +
                "END    \n" +
                "----- \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)   \n" +
                "BEGIN    \n" +
                "      SET @ObjectType1 = 0    \n" +
                "      SET @ObjectType2 = 99999    \n" +
                "END    \n" +
                "ELSE BEGIN    \n" +
                "      SET @ObjectType1 = @ObjectType    \n" +
                "      SET @ObjectType2 = @ObjectType    \n" +
                "END    \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')    \n" +
                "BEGIN    \n" +
                "   SET @ObjectName = '%'    \n" +
                "----- \n" +
                "SELECT @LECount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "WHERE ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd)) AND    \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND (" + ObrotroLogPrefix + "LogEntry.LogEvent in (@LogEvent1,@LogEvent2,@LogEvent3,@LogEvent4)) \n" +
                "-- \n" +
                " \n" +
                "END    \n" +
                "SELECT @LOCount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND    \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId    \n" +
                "WHERE  ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd)) AND    \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND    \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) AND   \n" +
                "      (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)    \n" +
                "AND " + ObrotroLogPrefix + "Object.Object_RecordID NOT IN ( SELECT   " + ObrotroLogPrefix + "ReferenceList.Object_RecordID FROM " + ObrotroLogPrefix + "ReferenceList)  \n" +
                "-------- \n" +
                "SELECT @LRCount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND    \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId    \n" +
                "     INNER JOIN  " + ObrotroLogPrefix + "ReferenceList ON " + ObrotroLogPrefix + "Object.Object_RecordID = " + ObrotroLogPrefix + "ReferenceList.Object_RecordID AND    \n" +
                "                 " + ObrotroLogPrefix + "Object.SiteId = " + ObrotroLogPrefix + "ReferenceList.SiteId    \n" +
                "  \n" +
                "WHERE  \n" +
                "   ((" + ObrotroLogPrefix + "LogEntry.DateTime > @iDateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @iDateTimeEnd) )  \n" +
                "   AND  \n" +
                "   (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName)  \n" +
                "   AND  \n" +
                "   (  ((" + ObrotroLogPrefix + "ReferenceList.ObjectType >= @ObjectType1) AND  (" + ObrotroLogPrefix + "ReferenceList.ObjectType <= @ObjectType2))  \n" +
                "      OR  \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2))  \n" +
                "   )  \n" +
                "   AND  \n" +
                "   (  (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)  \n" +
                "      OR  \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded LIKE @ObjectName)  \n" +
                "      OR  \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved LIKE @ObjectName)  \n" +
                "   )  \n" +
                "-------- \n" +
                "SELECT @LECount, @LOCount, @LRCount \n" +
                " \n"
            );
        }
        /// <summary>
        /// Count procedure with DATETIME parameters. Its result row holds the same three counters
        /// as V1, in the same order.
        /// </summary>
        internal string GetProcedureCodeFor_GetCountsV2(string ObrotroLogPrefix)
        {
            // Trace record of the V2 choice.
            System.Diagnostics.Trace.WriteLine("GetProcedureCodeFor_GetCountsV2 called");
            // Date defaults are applied to the parameters themselves, and the counting queries
            // otherwise match V1. A caller reading columns 0, 1 and 2 by position therefore works
            // with either form.
            return
            (
                "   @DateTimeBegin DATETIME,    \n" +
                "   @DateTimeEnd DATETIME,    \n" +
                "   @UserName  NVARCHAR(1024),    \n" +
                "   @LogEvent1 INTEGER,  @LogEvent2 INTEGER,  @LogEvent3 INTEGER,  @LogEvent4 INTEGER, \n" +
                "	@ObjectType INTEGER, \n" +
                "	@ObjectName NVARCHAR(1024) \n" +
                "AS    \n" +
                "DECLARE @LECount INTEGER, @LOCount INTEGER, @LRCount INTEGER \n" +
                "SET @LECount = 0 -- Otherwise returns DBNull\n" +
                "SET @LOCount = 0 -- Otherwise returns DBNull\n" +
                "SET @LRCount = 0 -- Otherwise returns DBNull\n" +
                "DECLARE @ObjectType1 INTEGER    \n" +
                "DECLARE @ObjectType2 INTEGER    \n" +
                "IF @DateTimeBegin IS NULL    \n" +
                "BEGIN    \n" +
                "   SET @DateTimeBegin = CONVERT(DATETIME,0)    \n" +
                "END    \n" +
                "IF @DateTimeEnd IS NULL    \n" +
                "BEGIN    \n" +
                "   SET @DateTimeEnd = DATEADD(day,2,GETUTCDATE())    \n" +
                "END    \n" +
                "IF (@UserName IS NULL) OR (LTRIM(@UserName) = '')    \n" +
                "BEGIN    \n" +
                "   SET @UserName = '%'    \n" +
                "END    \n" +
                "----- \n" +
                "IF (@ObjectType IS NULL)  OR (@ObjectType = -1)   \n" +
                "BEGIN    \n" +
                "      SET @ObjectType1 = 0    \n" +
                "      SET @ObjectType2 = 99999    \n" +
                "END    \n" +
                "ELSE BEGIN    \n" +
                "      SET @ObjectType1 = @ObjectType    \n" +
                "      SET @ObjectType2 = @ObjectType    \n" +
                "END    \n" +
                "IF (@ObjectName IS NULL) OR (LTRIM(@ObjectName) = '')    \n" +
                "BEGIN    \n" +
                "   SET @ObjectName = '%'    \n" +
                "----- \n" +
                "SELECT @LECount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "WHERE ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd)) AND    \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND (" + ObrotroLogPrefix + "LogEntry.LogEvent in (@LogEvent1,@LogEvent2,@LogEvent3,@LogEvent4)) \n" +
                "-- \n" +
                " \n" +
                "END    \n" +
                "SELECT @LOCount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND    \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId    \n" +
                "WHERE  ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd)) AND    \n" +
                "      (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName) AND    \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2)) AND   \n" +
                "      (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)    \n" +
                "AND " + ObrotroLogPrefix + "Object.Object_RecordID NOT IN ( SELECT   " + ObrotroLogPrefix + "ReferenceList.Object_RecordID FROM " + ObrotroLogPrefix + "ReferenceList)  \n" +
                "-------- \n" +
                "SELECT @LRCount = COUNT(*) \n" +
                "FROM " + ObrotroLogPrefix + "LogEntry    \n" +
                "     INNER JOIN " + ObrotroLogPrefix + "Object ON " + ObrotroLogPrefix + "LogEntry.LogEntry_RecordID = " + ObrotroLogPrefix + "Object.LogEntry_RecordID AND    \n" +
                "                " + ObrotroLogPrefix + "LogEntry.SiteId = " + ObrotroLogPrefix + "Object.SiteId    \n" +
                "     INNER JOIN  " + ObrotroLogPrefix + "ReferenceList ON " + ObrotroLogPrefix + "Object.Object_RecordID = " + ObrotroLogPrefix + "ReferenceList.Object_RecordID AND    \n" +
                "                 " + ObrotroLogPrefix + "Object.SiteId = " + ObrotroLogPrefix + "ReferenceList.SiteId    \n" +
                "  \n" +
                "WHERE  \n" +
                "   ((" + ObrotroLogPrefix + "LogEntry.DateTime > @DateTimeBegin) AND (" + ObrotroLogPrefix + "LogEntry.DateTime < @DateTimeEnd) )  \n" +
                "   AND  \n" +
                "   (" + ObrotroLogPrefix + "LogEntry.LogonUserName LIKE @UserName)  \n" +
                "   AND  \n" +
                "   (  ((" + ObrotroLogPrefix + "ReferenceList.ObjectType >= @ObjectType1) AND  (" + ObrotroLogPrefix + "ReferenceList.ObjectType <= @ObjectType2))  \n" +
                "      OR  \n" +
                "      ((" + ObrotroLogPrefix + "Object.ObjectType >= @ObjectType1) AND (" + ObrotroLogPrefix + "Object.ObjectType <= @ObjectType2))  \n" +
                "   )  \n" +
                "   AND  \n" +
                "   (  (" + ObrotroLogPrefix + "Object.ObjectName LIKE @ObjectName)  \n" +
                "      OR  \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesAdded LIKE @ObjectName)  \n" +
                "      OR  \n" +
                "      (" + ObrotroLogPrefix + "ReferenceList.ObjectNamesRemoved LIKE @ObjectName)  \n" +
                "   )  \n" +
                "-------- \n" +
                "SELECT @LECount, @LOCount, @LRCount \n" +
                " \n"
            );
        }
        //-------------------------

        // Adds a string-valued parameter to a command
        private static void AddStringParameter(DbCommand command, string parameterName, string value)
        {
            // Uses the command's own factory, so the parameter is of the provider type the command
            // expects.
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = parameterName;
            // A null value is sent as an empty string, so the parameter always carries a value
            // rather than a null reference.
            parameter.Value = value ?? "";
            command.Parameters.Add(parameter);
        }

        //  Verify whether a table or procedure already exists
        private bool FindObject(string objectName, string objectType, ref string ErrorMessage)
        {
            // Cleared first, so the caller sees an empty message whenever the lookup did not
            // throw.
            ErrorMessage = "";
            string commandText = "";
            // On 2005 and later, the lookup goes through OBJECT_ID and OBJECTPROPERTY. There
            // @ObjectType is a property name such as IsTable or IsProcedure, and the property must
            // equal 1. On other versions, including before the version has been read, the lookup
            // joins sysobjects to sysusers and matches on object name and owner name only.
            if (mySqlServerVersion == SqlServerVersion.Server2005)
            {
                commandText = "SELECT id from sysobjects WHERE (id = OBJECT_ID(@ObjectName)) AND (OBJECTPROPERTY(id, @ObjectType) = 1)";
            }
            else
            {
                commandText = "SELECT id FROM sysobjects INNER JOIN sysusers ON sysobjects.uid = sysusers.uid WHERE (sysusers.name = @SchemaName) AND (sysobjects.name = @ObjectName)";
            }
            DbCommand      DbCommand    = CreateCommand(commandText);
            DbDataReader   DbDataReader = null;
            bool           result       = false;
            AddStringParameter(DbCommand, "@ObjectName", objectName);
            if (mySqlServerVersion == SqlServerVersion.Server2005)
            {
                AddStringParameter(DbCommand, "@ObjectType", objectType);
            }
            else
            {
                // The stored schema name is upper-cased before it is compared with sysusers.name.
                AddStringParameter(DbCommand, "@SchemaName", mySchemaName.ToUpper());
            }
            // SqlClient rejects a command on a connection with a pending local transaction unless
            // the command is enlisted in it, so the current transaction from the base class is
            // attached.
            DbCommand.Transaction = GetTransaction();
            try
            {
                // A failed query is not rethrown. The exception text goes to ErrorMessage and the
                // reader stays null, so the method reports false.
                DbDataReader = DbCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("FindObject: " + ex);
                ErrorMessage = ex.Message;
            }
            if (DbDataReader != null)
            {
                // Any returned row counts as found; the id itself is never read.
                if (DbDataReader.Read())
                {   // Object found
                    result = true;
                }
                // The reader is closed before the command is disposed, freeing the connection for
                // the next reader.
                DbDataReader.Close();
            }
            DbCommand.Dispose();
            
            // false covers both "not found" and "query failed"; only a non-empty ErrorMessage
            // tells them apart.
            return result;
        }
        /// <summary>
        /// 'IsProcedure' is the OBJECTPROPERTY name used on 2005-and-later servers. On other
        /// servers the lookup is by name and owner only.
        /// </summary>
        internal override bool FindStoredProcedure(string procedureName, ref string ErrorMessage)
        {
            ErrorMessage    = "";
            return FindObject(procedureName, "IsProcedure", ref ErrorMessage);
        }
        internal override bool FindTable(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage    = "";
            // The table name is passed unqualified. The schema is applied inside FindObject,
            // either by the owner match or by OBJECT_ID's default name resolution.
            return FindObject(tableAccess.GetTableName(), "IsTable", ref ErrorMessage);
        }
        /// <summary>
        /// Builds a parameterized INSERT for every column except identity and database-timestamp
        /// columns, since the server fills those itself.
        /// </summary>
        internal override DbCommand GetInsertCommand(TableAccess tableAccess)
        {
            ArrayList columnList = tableAccess.GetColumns();
            // The table name is qualified with the schema only on Server2000 when a schema is
            // known, through GetObjectNameWithSchemaName.
            string commandText = "INSERT INTO " + GetObjectNameWithSchemaName(tableAccess.GetTableName());
            string statementColumnNames = " (";
            string statementColumnValueParameters = " VALUES (";
            // Example: columns Id (identity), Name and Status produce ' (Name,Status)', and '
            // VALUES (' followed by each kept column's value parameter text separated by commas.
            // The closing parenthesis is appended when the last column of the list is reached.
            for (int ix = 0; ix < columnList.Count; ix++)
            {
                TableColumn column = (TableColumn)columnList[ix];
                if (column.IsIdentity() == false && column.IsDbTimestamp() == false)
                {
                    if (ix == (columnList.Count - 1))
                    {
                        statementColumnNames += column.GetName() + ")";
                        statementColumnValueParameters += column.GetValueParameter() + ")";
                    }
                    else
                    {
                        statementColumnNames += column.GetName() + ",";
                        statementColumnValueParameters += column.GetValueParameter() + ",";
                    }
                }
            }
            commandText = commandText + statementColumnNames + statementColumnValueParameters;
            // The command is created only after the full text is known, because SqlDbCommand
            // receives its text at construction.
            DatabaseCommand command = CreateDatabaseCommand(commandText);
            // This second pass applies the same filter in the same order, so parameters are added
            // in the order of the placeholders in the text.
            for (int ix = 0; ix < columnList.Count; ix++)
            {
                TableColumn column = (TableColumn)columnList[ix];
                if (column.IsIdentity() == false && column.IsDbTimestamp() == false)
                {
                    command.AddParameter(column);
                }
            }
            // The command is returned unexecuted and without a transaction; the caller runs it.
            return command;
        }

        // Returns object name as [schemaname].[objectname]
        private string GetObjectNameWithSchemaName(string objectName)
        {
            // Adds the owner only when it is known and the server is Server2000. On 2005 and
            // later, and before verification, the name comes back unchanged. Example: schema
            // 'logowner' and name 'LogEntry' give 'logowner.LogEntry', with no square brackets.
            if (mySchemaName != "" && mySqlServerVersion == SqlServerVersion.Server2000)
            {
                objectName = mySchemaName + "." + objectName;
            }
            return objectName;
        }
        // Adds [SchemaName] to databaseobject_Name
        internal override string GetDatabaseObjectName(string objectName)
        {
            // Base-class hook that applies the same qualification as GetObjectNameWithSchemaName.
            return GetObjectNameWithSchemaName(objectName);
        }

		/// <summary>
		/// Reads the server's product version and maps it to SqlServerVersion. Anything below
		/// 8.00.760, and any query failure, yields ServerNotSupported.
		/// </summary>
		private SqlServerVersion GetServerVersion(ref string ErrorMessage)
        {
            ErrorMessage = "";
            SqlServerVersion result = SqlServerVersion.ServerNotSupported;

            // SERVERPROPERTY returns one row with the version string first; only that column is
            // parsed below.
            string commandText = "SELECT  SERVERPROPERTY('productversion'), SERVERPROPERTY ('productlevel'), SERVERPROPERTY ('edition')";
            DbCommand DbCommand = CreateCommand(commandText);
            DbDataReader DbDataReader = null;
            // Enlisted in the current transaction for the same reason as in FindObject.
            DbCommand.Transaction = GetTransaction();
            try
            {
                // A failing query leaves the reader null and the result ServerNotSupported, with
                // the message kept in ErrorMessage.
                DbDataReader = DbCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetServerVersion: " + ex);
                ErrorMessage = ex.Message;
                DbDataReader = null;
            }
            if (DbDataReader != null)
            {
                if (DbDataReader.Read())
                {   // Object found
                    string ProductVersion = DbDataReader.GetString(0);
                    string serviceLevel = DbDataReader.GetString(1);
                    string sqlEdition = DbDataReader.GetString(2);
                    // Split the version string e.g. 8.00.760 into version, release and build
                    char[] separators = { '.' };
                    // Example: '8.00.760' splits into 8, 0 and 760. Empty entries are dropped, so
                    // doubled dots do not create blank parts.
                    string[] versionParts = ProductVersion.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    long version = Convert.ToInt32(versionParts[0]);
                    long release = Convert.ToInt32(versionParts[1]);
                    long build = Convert.ToInt32(versionParts[2]);


                    // For major version 8, '8.00.760' passes on the build test, while '8.00.534'
                    // (release 0, build 534) fails and stays ServerNotSupported. Any release above
                    // 0 passes whatever the build.
                    if (version == 8)
                    {
                        if (release > 0 || build >= 760)
                        {
                            result = SqlServerVersion.Server2000;
                        }
                    }
                    // Every major version above 8, for example '9.00.1399', is treated as
                    // Server2005. Versions below 8 keep ServerNotSupported.
                    if (version > 8)
                    {
                        result = SqlServerVersion.Server2005;                        
                    }
                }             
                // Closed before the command is disposed, so the connection can serve the next
                // reader.
                DbDataReader.Close();
                DbDataReader = null;
            }
            DbCommand.Dispose();
            return result;
        }

        /// <summary>
        /// Runs the named GetFarmData procedure and compares the farm it reports with the
        /// configured one. The result row must carry an int database type, an int schema version
        /// and a string farm name, in columns 0 to 2.
        /// </summary>
        private LogResult VerifyFarmName(string procedureName, string configuredFarmName, ref string ErrorMessage)
        {
            ErrorMessage = "";
            // This is returned when the procedure fails, returns no row or reports a database type
            // other than SQLServer, and also when reading the row throws.
            LogResult result = LogResult.FarmNotConfigured;

            // procedureName is used as command text with StoredProcedure type. It may be bare, as
            // on Server2005, or owner-qualified as 'owner.name', as GetSchemaName passes it.
            DbCommand DbCommand = CreateCommand(procedureName);
            // Enlisted in the current transaction for the same reason as the other lookups.
            DbCommand.Transaction = GetTransaction();
            DbCommand.CommandType = CommandType.StoredProcedure;
            DbDataReader DbDataReader = null;
            try
            {
                // An error such as a missing procedure is caught here. Its message is kept in
                // ErrorMessage and the result stays FarmNotConfigured.
                DbDataReader = DbCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("VerifyFarmName: " + ex);
                ErrorMessage = ex.Message;
                DbDataReader = null;
            }
            DbCommand.Dispose();
            if (DbDataReader != null)
            {
                try
                {
                    if (DbDataReader.Read())
                    {   // Farm found
                        LogDatabaseType databaseType    = (LogDatabaseType)(DbDataReader.GetInt32(0));
                        int             version         = DbDataReader.GetInt32(1);
                        string          farmName        = DbDataReader.GetString(2);
                        // Only a SQLServer database type leads to a farm comparison; any other
                        // type falls through to FarmNotConfigured.
                        if (databaseType == LogDatabaseType.SQLServer)
                        {
                            DbDataReader.Close();
                            // The comparison ignores case, so a configured 'FarmA' matches a
                            // stored 'farma'.
                            if (configuredFarmName.Equals(farmName,StringComparison.InvariantCultureIgnoreCase))
                            {   // Farmname found in database is equal to specified farm
                                return LogResult.Success;
                            }
                            else
                            {   // Farm name found in database is different from specified farm in LogDatabaseConfiguration
                                return LogResult.FarmNameMismatch;
                            }

                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any exception while reading the row, including a type mismatch in the Get
                    // calls, leaves FarmNotConfigured and records the message.
                    Trace.WriteLine("VerifyFarmName: " + ex);
                    ErrorMessage = ex.Message;
                }
                DbDataReader.Close();
            }
            return result; 
        }

        //  Check if the stored procedure GetFarmData exists in the database 
        private LogResult GetSchemaName(TableAccess tableAccess, string farmName, ref string schemaName, ref string ErrorMessage)
        {
            // Both outputs are cleared first, so on the Server2005 path schemaName stays empty and
            // names are left unqualified.
            ErrorMessage = "";
            schemaName = "";
            // On 2005 and later, the unqualified procedure name is run directly and no owner list
            // is built.
            if (mySqlServerVersion == SqlServerVersion.Server2005)
            {
                string procedureName = tableAccess.ObrotroLogPrefix + "GetFarmData";
                return VerifyFarmName(procedureName, farmName, ref ErrorMessage);
            }

            // The schema is the user that owns the object; every owner of a GetFarmData procedure is tried.
            
            ArrayList  schemaList   = new ArrayList();
            // The query matches on object name only, so any object with the name
            // prefix+GetFarmData contributes its owner, and a database with several owners yields
            // several candidates.
            string     commandText  = "SELECT sysusers.name FROM sysusers INNER JOIN sysobjects ON sysusers.uid = sysobjects.uid WHERE (sysobjects.name = @ProcedureName)";
            DbCommand  DbCommand    = CreateCommand(commandText);
            DbDataReader DbDataReader = null;
            AddStringParameter(DbCommand, "@ProcedureName", tableAccess.ObrotroLogPrefix + "GetFarmData");
            // Enlisted in the current transaction, as in FindObject.
            DbCommand.Transaction = GetTransaction();
            try
            {
                DbDataReader = DbCommand.ExecuteReader();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetSchemaName: " + ex);
                ErrorMessage = ex.Message;
                DbDataReader = null;
            }
            if (DbDataReader != null)
            {
                // All owner names are collected and the reader is closed before any VerifyFarmName
                // call. Each of those calls opens its own reader on the same connection, and
                // SqlClient normally allows only one open reader per connection.
                while (DbDataReader.Read())
                {
                    schemaList.Add(DbDataReader.GetString(0));
                }
                DbDataReader.Close();
                DbDataReader = null;
            }
            DbCommand.Dispose();
            DbCommand = null;
            {   // search all schemas
                bool farmNameMismatch = false;
                // Candidates are tried in the order the query returned them. The first one whose
                // procedure reports the configured farm wins, and its owner becomes the schema.
                foreach (string name in schemaList)
                {
                    string procedureName = name + "." + tableAccess.ObrotroLogPrefix + "GetFarmData";
                    LogResult result = VerifyFarmName(procedureName, farmName, ref ErrorMessage);
                    switch(result)
                    {
                        case LogResult.Success:
                        {   // IMAFarm found
                            schemaName = name;
                            return LogResult.Success;
                        }
                        case LogResult.FarmNameMismatch:
                        {
                            // A mismatch is remembered but the search continues, because another
                            // owner's procedure may still match the farm.
                            farmNameMismatch = true;
                            break;
                        }
                        case LogResult.FarmNotConfigured:
                        {
                            break;
                        }
                        // Any other result ends the search and is passed on unchanged.
                        default:
                        {   // Error found
                            return result;
                        }
                    }
                }
                if (farmNameMismatch)
                {   // In this case GetFarmData was found in current database, but
                    // It was for a different farm
                    return LogResult.FarmNameMismatch;
                }
            }
            // Reached when there are no owners, or when every candidate reported no usable farm
            // row.
            return LogResult.FarmNotConfigured;
        }

        /// <summary>
        /// Cached per connection. The first success stores the schema and sets the verified flag,
        /// and later calls return Success without touching the database until OnConnectionClosed
        /// clears the flag.
        /// </summary>
        internal LogResult ReadSchemaName(TableAccess tableAccess, string farmName, ref string ErrorMessage)
        {
            ErrorMessage = "";
            if (mySchemaNameVerified)
            {   // This is done for each new database connection
                return LogResult.Success;
            }
            string schemaName = "";
            LogResult result = GetSchemaName(tableAccess, farmName, ref schemaName, ref ErrorMessage);
            // On failure neither field changes, so the next call queries the database again.
            if(result != LogResult.Success)
            {
                return result;
            }
            // On Server2005 this stores an empty schema, so GetObjectNameWithSchemaName still
            // leaves names unqualified.
            mySchemaName = schemaName;
            mySchemaNameVerified = true;
            return LogResult.Success;
        }

        /// <summary>
        /// Resets all three fields to their constructor values, so the next connection repeats
        /// version detection and schema lookup.
        /// </summary>
        internal override void OnConnectionClosed()
        {
            mySchemaName         = "";
            mySchemaNameVerified = false;
            mySqlServerVersion   = SqlServerVersion.ServerNotSupported;
        }
        
        /// <summary>
        /// Shared first step for testing, clearing and initializing: detect the version, refuse
        /// unsupported servers, then resolve the schema for the configured farm.
        /// </summary>
        private LogResult VerifyDatabaseAndFarm(TableAccess tableAccess, ref string ErrorMessage)
        {
            LogResult result    = LogResult.Success;
            string    farmName  = LogDatabaseConfiguration.FarmName;
            // Stored in the field before ReadSchemaName, because GetSchemaName and FindObject
            // branch on it.
            mySqlServerVersion  = GetServerVersion(ref ErrorMessage);
            // The version query's ErrorMessage, if any, reaches the caller together with
            // DatabaseNotSupported.
            if (mySqlServerVersion == SqlServerVersion.ServerNotSupported)
            {
                return LogResult.DatabaseNotSupported;
            }
            // If the schema was already verified on this connection, this returns Success at once,
            // although the version is re-read on every call.
            result = ReadSchemaName(tableAccess, farmName, ref ErrorMessage);
            return result;
        }

        internal override LogResult OnTestConnection(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage        = "";
            LogResult result    = VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
            // A database in which the farm's GetFarmData procedure does not yet exist is
            // acceptable for a configuration test, because OnInitializeFirstTable creates it.
            // FarmNameMismatch, DatabaseNotSupported and any other result still reach the caller.
            if (result == LogResult.FarmNotConfigured)
            {   // Accept FarmNotConfigured when testing configuration
                return LogResult.Success;
            }
            return result;
        }

        /// <summary>
        /// Clearing the log requires full verification. Unlike the test, FarmNotConfigured is
        /// returned to the caller unchanged.
        /// </summary>
        internal override LogResult OnClearLog(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage    = "";
            return VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
        }
        
        /// <summary>
        /// Verifies the database. When no GetFarmData procedure reports the farm, it creates one
        /// and then resolves the schema through it.
        /// </summary>
        internal override LogResult OnInitializeFirstTable(TableAccess tableAccess, ref string ErrorMessage)
        {
            ErrorMessage = "";
            LogResult result = VerifyDatabaseAndFarm(tableAccess, ref ErrorMessage);
            switch (result)
            {
                case LogResult.Success:
                {
                    return LogResult.Success;
                }
                case LogResult.FarmNotConfigured:
                {
                    // Create procedure GetFarmData
                    string headerComment = "-- returns farm data";
                    // The generated procedure returns one row: the SQL database type as an
                    // integer, schema version 1, and the farm name as a string literal, matching
                    // the three columns VerifyFarmName reads. Single quotes in the farm name are
                    // doubled so the literal stays valid, turning A'B into 'A''B'. A null name
                    // becomes an empty literal.
                    string bodyCode     = "AS   \n"
                                        + "SELECT " + ((int)DatabaseType.SQL_TYPE).ToString() + " AS DatabaseType, 1 AS SchemaVersion, '" + (LogDatabaseConfiguration.FarmName ?? "").Replace("'", "''") + "' AS FarmName\n";
                    string procedureName = tableAccess.ObrotroLogPrefix + "GetFarmData";
                    // The header comment and body are handed over separately, and the returned
                    // result decides whether initialization continues.
                    result = FindOrCreateProcedure(procedureName, headerComment, bodyCode, ref ErrorMessage);
                    if(result != LogResult.Success)
                    {
                        return result;
                    }
                    // Now read back the schemaname
                    result = ReadSchemaName(tableAccess,LogDatabaseConfiguration.FarmName, ref ErrorMessage);
                    // The earlier failed verification left the verified flag false, so
                    // ReadSchemaName just above queried again and can find the owner of the newly
                    // created procedure.
                    if(result != LogResult.Success)
                    {
                        return result;
                    }
                    return LogResult.Success;
                }
                // DatabaseNotSupported, FarmNameMismatch and any other result are returned without
                // creating anything.
                default:
                {   // Error found
                    return result;
                }
            }
        }

        // Returns command string used to read the Log-Identity value in the ObjectLog-table 
        internal override string GetRefreshCommandString(string shortTableName)
        {
            // The column containg the value refreshed by the command is not specified in the SQLServer version of the 
            // command string
            string refreshCommand = "SELECT @@IDENTITY";
            // @@IDENTITY returns the last identity value generated in the current session, in any
            // table and any scope, including values produced by triggers.
            return refreshCommand;
        }
        // Special functions invoked when tables has been created in the database
        internal override LogResult OnTableCreated(TableAccess tableAccess, ref string ErrorMessage)
        {
            // Clears ErrorMessage and reports Success for every table.
            ErrorMessage     = "";
            // No special functions for SQL Server at the time.
            return LogResult.Success;
        }
        // Create database-specific column for table 
        internal override TableColumn CreateTableColumn(string name, DbType datatype)
        {
            // Each overload passes its arguments unchanged to the matching SqlTableColumn
            // constructor, so table definitions built through the base class get SQL Server
            // columns.
            return new SqlTableColumn(name, datatype);
        }
        // Create database-specific column for table 
        internal override TableColumn CreateTableColumn(string name, DbType datatype, int datasize)
        {
            // Same as above, with an explicit data size.
            return new SqlTableColumn(name, datatype, datasize);
        }
        // Create database-specific column for table 
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed)
        {
            // Same as above, with an explicit nullability flag.
            return new SqlTableColumn(name, datatype, isNullAllowed);
        }
        // Create database-specific column for table 
        internal override TableColumn CreateTableColumn(string name, DbType datatype, bool isNullAllowed, DatatypeSpecifier specifier)
        {
            // Same as above, with nullability and a DatatypeSpecifier passed through.
            return new SqlTableColumn(name, datatype, isNullAllowed, specifier);
        }
    }
}
