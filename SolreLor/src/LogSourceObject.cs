/*
 * Manages a COM+ serviced component that writes and reads log entries, logged objects and
 * reference lists in database tables, and that also clears or tests a log database. Each instance
 * owns an AccessWrapper holding three table access objects. These are created and initialized
 * lazily, inside a transaction, on the first data call after Init has stored the table name
 * prefix. Most public methods take the shared Lock.DatabaseConfiguration, open a connection
 * through LogDatabaseConfiguration, run their work in a transaction and return a LogResult, with
 * details left in LastErrorMessage. A log entry must come from CreateLogEntry on the same instance
 * before it can be inserted or updated, and DisposeLogEntry releases it. Init also compiles an XSD
 * for property lists, which GetSchema returns.
 */
namespace SolreLor {
	using System;

    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.EnterpriseServices;
    using System.Diagnostics;
    using System.Globalization;
    using System.Data.SqlClient;
    using System.Data.OracleClient;
    using System.Data;
    using System.Data.Common;
    using System.Xml;
    using System.Xml.Schema;
    using System.IO;
    using System.Security.Principal;
    using System.Threading;

    /// <summary>
    /// Callers reach this serviced component through ILogSource because no class interface is
    /// generated. Component-level access checks are on, and each method lists the SecurityRole
    /// names allowed to call it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("e21a9519-fc63-3e5f-a39a-edc8f38c5a80")]
    [ComponentAccessControl(true)]

    public class LogSourceObject : ServicedComponent, ILogSource
    {
    /// <summary>
    /// Shared by all instances, this table holds every live instance's AccessWrapper as both key
    /// and value, so CloseAllTableAccessObjects can reach them all. The constructor adds an entry
    /// and Destroy removes it.
    /// </summary>
    internal static Hashtable s_AccessHashTable = new Hashtable();

/// <summary>
/// Holds the message of the most recent failure. Most methods reset it to "" on entry, so it
/// describes only the latest call.
/// </summary>
public string LastErrorMessage
{
		get { return myLastErrorMessage; }
		set { myLastErrorMessage = value; }
}

/// <summary>
/// This property and the two below pass straight through to this instance's AccessWrapper, whose
/// table access objects are built by InitTableAccessObjects on the first data call.
/// </summary>
public TableAccessLogEntry LogEntryAccess
{
		get { return myAccess.LogEntryAccess; }
}

public TableAccessObject ObjectAccess
{
		get { return myAccess.ObjectAccess; }
}

public TableAccessReferenceList ReferenceListAccess
{
		get { return myAccess.ReferenceListAccess; }
}

/// <summary>
/// Creates a fresh AccessWrapper, registers it in the shared table and marks its table objects as
/// not initialized, so the first data call builds them. The schema state stays empty until Init
/// runs.
/// </summary>
public LogSourceObject()
{
		myLastErrorMessage = "";
		myTableNamePrefix = "";
		myAccess = new AccessWrapper();

		// add access to active list
		if (!s_AccessHashTable.ContainsKey(myAccess))
			s_AccessHashTable.Add(myAccess, myAccess);

		myAccess.ObjectsInitialized = false;

		myLogEntryHashTable = new Hashtable();

		mySchema = null;
		mySchemaCode = "";
		mySchemaValidationError = "";
		mySchemaValidationFailed = false;
}

/// <summary>
/// Handler given to XmlSchema.Read. It keeps the validation message and raises the flag that
/// CompileSchema checks after reading. When several errors arrive, only the last message is kept.
/// </summary>
private void SchemaValidationEventHandler(Object sender, ValidationEventArgs e)
{
		mySchemaValidationError = e.Message;
		System.Diagnostics.Trace.WriteLine("Schema Validation, error = " + mySchemaValidationError);
		mySchemaValidationFailed = true;
}

/// <summary>
/// Parses XSD text and then compiles it in an XmlSchemaSet. It returns the schema, or null with the
/// reason in myLastErrorMessage. Failure can occur at three points: creating the reader, reading
/// (through an exception or a validation event) and compiling.
/// </summary>
private XmlSchema CompileSchema(string xsdSchemaCode)
{
	XmlSchema schema = null;
	StringReader stream = null;

	try
	{
		stream = new StringReader(xsdSchemaCode);
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.Write(e);
		myLastErrorMessage = e.Message;
		return null;
	}

	// Resetting before reading keeps a failure flag from an earlier call from rejecting this
	// schema.
	mySchemaValidationFailed = false;
	mySchemaValidationError = "";

	// DTD processing is prohibited and no resolver is set, so no DTD is processed and no external
	// reference is fetched while the schema text is read.
	XmlReaderSettings readerSettings = new XmlReaderSettings();
	readerSettings.DtdProcessing = DtdProcessing.Prohibit;
	readerSettings.XmlResolver = null;

	try
	{
		schema = XmlSchema.Read(XmlReader.Create(stream, readerSettings), new ValidationEventHandler(SchemaValidationEventHandler));
	}
	catch (Exception e)
	{
		// Text that is not well-formed XML throws here instead of reaching the handler.
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		return null;
	}

	// Validation problems arrive through the handler rather than as exceptions, so this flag is
	// the only sign of them here.
	if (mySchemaValidationFailed)
	{
		myLastErrorMessage = mySchemaValidationError;
		return null;
	}

	// Compiling inside a set checks references between schema components, which reading alone does
	// not resolve.
	XmlSchemaSet schemaSet = new XmlSchemaSet();
	schemaSet.Add(schema);

	try
	{
		schemaSet.Compile();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		return null;
	}

	return schema;
}

/// <summary>
/// Reads mySchema under the same lock that Init uses to write it. The result is null when Init has
/// not run or the last compile failed.
/// </summary>
internal XmlSchema GetSchema()
{
	XmlSchema schema;

	lock (Lock.PropertyListSchemaState)
	{
		schema = mySchema;
	}

	return schema;
}

/// <summary>
/// Builds this instance's three table access objects once, using the stored prefix, and then
/// initializes them in a single transaction. It commits only when every step succeeds and rolls
/// back otherwise.
/// </summary>
private LogResult InitTableAccessObjects(DatabaseConnection Connection)
{
	LogResult result = LogResult.Success;

	// Once the flag is set, no connection work is done here, whichever connection is passed in.
	if (myAccess.ObjectsInitialized)
		return LogResult.Success;

	result = myAccess.CreateTableAccessObjects(this, Connection, myTableNamePrefix);
	if (result != LogResult.Success)
		return result;

	try
	{
		Connection.BeginTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine("InitTableAccessObjects: " + e);
		myLastErrorMessage = e.Message;
		return LogResult.TransactionFailed;
	}

	// The connection hooks bracket the three table inits: the first hook receives the log entry
	// table and the last receives the reference list table. The first non-success result skips
	// every later step.
	try
	{
		result = Connection.OnInitializeFirstTable(myAccess.LogEntryAccess, ref myLastErrorMessage);

		if (result == LogResult.Success)
			result = myAccess.LogEntryAccess.InitTableAccess(Connection, ref myLastErrorMessage);

		if (result == LogResult.Success)
			result = myAccess.ObjectAccess.InitTableAccess(Connection, ref myLastErrorMessage);

		if (result == LogResult.Success)
			result = myAccess.ReferenceListAccess.InitTableAccess(Connection, ref myLastErrorMessage);

		if (result == LogResult.Success)
			result = Connection.OnLastTableInitialized(myAccess.ReferenceListAccess, ref myLastErrorMessage);
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine("InitTableAccessObjects: " + e);
		myLastErrorMessage = e.Message;
		result = LogResult.InternalError;
	}

	// A commit or rollback exception replaces any earlier result with TransactionFailed.
	try
	{
		if (result == LogResult.Success)
			Connection.CommitTransaction();
		else
			Connection.RollbackTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine("InitTableAccessObjects: " + e);
		myLastErrorMessage = e.Message;
		return LogResult.TransactionFailed;
	}

	// Only a successful init is kept; a failed one is retried on the next call.
	if (result == LogResult.Success)
		myAccess.ObjectsInitialized = true;

	return result;
}

/// <summary>
/// Stores the table name prefix and compiles the property list schema. Example: Init("X_", "")
/// compiles defaultXsdSchemaCode and returns Success if it compiles, while a null argument returns
/// InvalidParameter with nothing changed. The prefix is stored even when the schema fails to
/// compile.
/// </summary>
[SecurityRole("ObrotroLogReader")]
[SecurityRole("ObrotroLogWriter")]
[ComVisible(true)]
public LogResult Init(string tableNamePrefix, string xsdSchemaCode)
{
	LogResult result = LogResult.Success;

	if (tableNamePrefix == null || xsdSchemaCode == null)
		return LogResult.InvalidParameter;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();
		myTableNamePrefix = tableNamePrefix;

		mySchemaCode = xsdSchemaCode;

		if (mySchemaCode == "")
			mySchemaCode = defaultXsdSchemaCode;

		lock (Lock.PropertyListSchemaState)
		{
			mySchema = CompileSchema(mySchemaCode);
		}

		Lock.DatabaseConfiguration.Exit();
	}

	// The result depends only on whether a compiled schema is now stored, read under the schema
	// lock.
	lock (Lock.PropertyListSchemaState)
	{
		if (mySchema == null)
		{
			result = LogResult.XmlValidationFailed;
		}
		else
		{
			result = LogResult.Success;
		}
	}

	return result;
}

/// <summary>
/// Under the configuration lock, closes this instance's table access objects, removes its wrapper
/// from the shared table and clears the init flag. It then calls the ServicedComponent Dispose.
/// </summary>
[SecurityRole("ObrotroLogReader")]
[SecurityRole("ObrotroLogWriter")]
[ComVisible(true)]
public void Destroy()
{
	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		myAccess.CloseTableAccessObjects();

		if (s_AccessHashTable.ContainsKey(myAccess))
			s_AccessHashTable.Remove(myAccess);

		myAccess.ObjectsInitialized = false;

		Lock.DatabaseConfiguration.Exit();
	}

	Dispose();
}

		/// <summary>
		/// Creates a LogEntryRecord with event LogEntryCreated and registers it in
		/// myLogEntryHashTable; no connection is opened here. Registration is what lets
		/// InsertLogEntry, UpdateObjectId and UpdateLogEntryStatus accept the entry later. Any null
		/// argument returns InvalidParameter and a null entry.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogWriter")]
public ILogEntry CreateLogEntry(
	string logOnUserName,
	string logOnUserId,
	string logOnHostName,
	string logOnHostId,
	out LogResult result)
{
	myLastErrorMessage = "";

	if (logOnUserName == null || logOnUserId == null ||
		logOnHostName == null || logOnHostId == null)
	{
		result = LogResult.InvalidParameter;
		return null;
	}

	LogEntryRecord logEntry = null;
	result = LogResult.Success;

	// Counterpart of StartDisconnectTimer in DisposeLogEntry, which starts the timer once no
	// registered entry is left.
	LogDatabaseConfiguration.StopDisconnectTimer();

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		logEntry = new LogEntryRecord();

		logEntry.Init(
			this,
			LogEventType.LogEntryCreated,
			logOnUserName,
			logOnUserId,
			logOnHostName,
			logOnHostId);

		myLogEntryHashTable.Add(logEntry, logEntry);

		Lock.DatabaseConfiguration.Exit();
	}

	return logEntry;
}

		/// <summary>
		/// Reads one log entry by ID. Every out parameter gets a default first (MinValue, "",
		/// Failure, null), so a failed read still returns defined values. When userId is non-empty,
		/// the impersonation account is switched to userId and password for the read and restored
		/// afterwards; a null or empty userId reads under the current account.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogReader")]
public LogResult GetLogEntryData(
	string userId,
	string password,
	long logEntry_ID,
	out LogEventType eventType,
	out DateTime logDateTime,
	out string logOnUserName,
	out string logOnUserId,
	out string logOnHostName,
	out string logOnHostId,
	out string hostName,
	out string hostId,
	out LogEntryStatus status,
	out long[] objectIds)
{
	myLastErrorMessage = "";

	eventType = LogEventType.None;
	logDateTime = DateTime.MinValue;
	logOnUserName = "";
	logOnUserId = "";
	logOnHostName = "";
	logOnHostId = "";
	hostName = "";
	hostId = "";
	status = LogEntryStatus.Failure;
	objectIds = null;

	LogResult result = LogResult.Success;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		string oldUserName = "";
		string oldPassword = "";
		if (userId != null && userId.Length > 0)
		{
			LogDatabaseConfiguration.s_Impersonation.GetAccountInfo(ref oldUserName, ref oldPassword);
			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(userId, password);
		}

		result = InternalGetLogEntryData(
			logEntry_ID,
			ref eventType,
			ref logDateTime,
			ref logOnUserName,
			ref logOnUserId,
			ref logOnHostName,
			ref logOnHostId,
			ref hostName,
			ref hostId,
			ref status,
			ref objectIds);

		// Uses the same condition as the switch, so the saved account is restored only when it was
		// replaced.
		if (userId != null && userId.Length > 0)
			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(oldUserName, oldPassword);

		Lock.DatabaseConfiguration.Exit();
	}

	// On success, any message left by a step that did not change the result is cleared.
	if (result == LogResult.Success)
		myLastErrorMessage = "";

	return result;
}

/// <summary>
/// Opens a connection with the flag false, as all three read paths do, and makes sure the table
/// access objects exist. Inside a transaction it reads the row together with its object IDs and
/// copies the fields out. A read exception becomes ReadFailed. The transaction is committed whether
/// or not the read succeeded, and a commit exception turns the result into TransactionFailed.
/// </summary>
private LogResult InternalGetLogEntryData(
	long logEntry_ID,
	ref LogEventType eventType,
	ref DateTime logDateTime,
	ref string logOnUserName,
	ref string logOnUserId,
	ref string logOnHostName,
	ref string logOnHostId,
	ref string hostName,
	ref string hostId,
	ref LogEntryStatus status,
	ref long[] objectIds)
{
	LogEntryRecord logEntry = null;

	LogResult result = LogResult.Success;

	// Each call stores the newly opened connection on this instance's wrapper before the tables
	// are initialized through it.
	myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
		ref result,
		false,
		ref myLastErrorMessage);

	if (result != LogResult.Success)
		return result;

	result = InitTableAccessObjects(myAccess.Connection);

	if (result != LogResult.Success)
	{
		return result;
	}

	try
	{
		myAccess.Connection.BeginTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		return LogResult.TransactionFailed;
	}


	try
	{
		result = myAccess.LogEntryAccess.Read(
			this,
			logEntry_ID,
			out logEntry,
			out objectIds);

		// GetData runs only after a successful Read; otherwise the entry fields keep the defaults
		// set by GetLogEntryData.
		if (result == LogResult.Success)
		{
			logEntry.GetData(
				out eventType,
				out logDateTime,
				out logOnUserName,
				out logOnUserId,
				out logOnHostName,
				out logOnHostId,
				out hostName,
				out hostId,
				out status);
		}
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		result = LogResult.ReadFailed;
	}

	try
	{
		myAccess.Connection.CommitTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		result = LogResult.TransactionFailed;
	}

	return result;
}

		/// <summary>
		/// Follows the same steps as GetLogEntryData for one object row: defaults, optional account
		/// switch, internal read, then restore. It returns the stored property list text and the
		/// IDs of the object's reference lists.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogReader")]
public LogResult GetObjectData(
	string userId,
	string password,
	long object_ID,
	out LogAdminTaskType adminTaskType,
	out long objectType,
	out string objectName,
	out string objectId,
	out string propertyList,
	out long adminTaskFormatResId,
	out long[] referenceListIDs)
{
	myLastErrorMessage = "";

	adminTaskType = LogAdminTaskType.None;
	objectType = 0;
	objectName = "";
	objectId = "";
	propertyList = "";
	adminTaskFormatResId = 0;
	referenceListIDs = null;

	LogResult result = LogResult.Success;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		string oldUserName = "";
		string oldPassword = "";

		if (userId != null && userId.Length > 0)
		{
			LogDatabaseConfiguration.s_Impersonation.GetAccountInfo(
				ref oldUserName, ref oldPassword);

			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(userId, password);
		}

		result = InternalGetObjectData(
			object_ID,
			ref adminTaskType,
			ref objectType,
			ref objectName,
			ref objectId,
			ref propertyList,
			ref adminTaskFormatResId,
			ref referenceListIDs);

		if (userId != null && userId.Length > 0)
			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(oldUserName, oldPassword);

		Lock.DatabaseConfiguration.Exit();
	}

	if (result == LogResult.Success)
		myLastErrorMessage = "";

	return result;
}

/// <summary>
/// Same sequence as InternalGetLogEntryData but for the object table. A commit exception here
/// records its message and keeps the earlier result, so a successful read still returns Success and
/// GetObjectData then clears that message.
/// </summary>
private LogResult InternalGetObjectData(
	long object_ID,
	ref LogAdminTaskType adminTaskType,
	ref long objectType,
	ref string objectName,
	ref string objectId,
	ref string propertyList,
	ref long adminTaskFormatResId,
	ref long[] referenceListIDs)
{
	ObjectRecord logObject = null;

	LogResult result = LogResult.Success;

	myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
		ref result,
		false,
		ref myLastErrorMessage);

	if (result != LogResult.Success)
		return result;

	result = InitTableAccessObjects(myAccess.Connection);

	if (result != LogResult.Success)
	{
		return result;
	}

	try
	{
		myAccess.Connection.BeginTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		return LogResult.TransactionFailed;
	}

	try
	{
		result = myAccess.ObjectAccess.Read(
			this,
			object_ID,
			out logObject,
			out propertyList,
			out referenceListIDs);

		if (result == LogResult.Success)
		{
			logObject.GetData(
				out adminTaskType,
				out objectType,
				out objectName,
				out objectId,
				out adminTaskFormatResId);
		}
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		result = LogResult.ReadFailed;
	}

	try
	{
		myAccess.Connection.CommitTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
	}

	return result;
}

		/// <summary>
		/// Reads one reference list: object type, single-reference flag, the original, added and
		/// removed object names with their IDs, and the format resource IDs. Defaults are "", false
		/// and 0.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogReader")]
public LogResult GetReferenceListData(
	string userId,
	string password,
	long referenceList_ID,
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
	myLastErrorMessage = "";

	objectType = 0;
	isSingleRef = false;
	objectNamesOriginal = "";
	objectIdsOriginal = "";
	objectNamesAdded = "";
	objectIdsAdded = "";
	formatResId_Added = 0;
	objectNamesRemoved = "";
	formatResId_Removed = 0;

	LogResult result = LogResult.Success;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		string oldUserName = "";
		string oldPassword = "";

		if (userId != null && userId.Length > 0)
		{
			LogDatabaseConfiguration.s_Impersonation.GetAccountInfo(ref oldUserName, ref oldPassword);
			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(userId, password);
		}

		result = InternalGetReferenceListData(
			referenceList_ID,
			ref objectType,
			ref isSingleRef,
			ref objectNamesOriginal,
			ref objectIdsOriginal,
			ref objectNamesAdded,
			ref objectIdsAdded,
			ref formatResId_Added,
			ref objectNamesRemoved,
			ref formatResId_Removed);

		if (userId != null && userId.Length > 0)
			LogDatabaseConfiguration.s_Impersonation.SetAccountInfo(oldUserName, oldPassword);

		Lock.DatabaseConfiguration.Exit();
	}

	if (result == LogResult.Success)
		myLastErrorMessage = "";

	return result;
}

/// <summary>
/// Reads from the reference list table. Commit failures are handled as in InternalGetObjectData:
/// they record a message but keep the result.
/// </summary>
private LogResult InternalGetReferenceListData(
	long referenceList_ID,
	ref long objectType,
	ref bool isSingleRef,
	ref string objectNamesOriginal,
	ref string objectIdsOriginal,
	ref string objectNamesAdded,
	ref string objectIdsAdded,
	ref long formatResId_Added,
	ref string objectNamesRemoved,
	ref long formatResId_Removed)
{
	ReferenceListRecord referenceList = null;

	LogResult result = LogResult.Success;

	myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
		ref result,
		false,
		ref myLastErrorMessage);

	if (result != LogResult.Success)
		return result;

	result = InitTableAccessObjects(myAccess.Connection);

	if (result != LogResult.Success)
		return result;

	try
	{
		myAccess.Connection.BeginTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		return LogResult.TransactionFailed;
	}

	try
	{
		result = myAccess.ReferenceListAccess.Read(
			this,
			referenceList_ID,
			out referenceList);

		if (result == LogResult.Success)
		{
			referenceList.GetData(
				out objectType,
				out isSingleRef,
				out objectNamesOriginal,
				out objectIdsOriginal,
				out objectNamesAdded,
				out objectIdsAdded,
				out formatResId_Added,
				out objectNamesRemoved,
				out formatResId_Removed);
		}
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
		result = LogResult.ReadFailed;
	}

	try
	{
		myAccess.Connection.CommitTransaction();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		myLastErrorMessage = e.Message;
	}

	return result;
}

		/// <summary>
		/// Writes a registered entry as a new row with status Unconfirmed in its own transaction
		/// and returns the row's Record_ID. The connection is opened with the flag true, as all
		/// write paths do. On any failure logEntry_ID stays 0, a ConnectionFailure event goes to
		/// the shared connection, and myLastErrorMessage is copied into ErrorMessage.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogWriter")]
public LogResult InsertLogEntry(
	ILogEntry logEntry,
	out long logEntry_ID,
	ref string ErrorMessage)
{
	ErrorMessage = "";
	myLastErrorMessage = "";

	LogResult result = LogResult.Success;
	logEntry_ID = 0;

	if (logEntry == null)
		return LogResult.InvalidParameter;

	LogEntryRecord logEntryObject = (LogEntryRecord) logEntry;

	if (logEntryObject == null)
		return LogResult.InvalidParameter;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		// Rejects an entry that was created by another instance or has already been disposed. This
		// early return still calls Exit, keeping Init and Exit paired on every path.
		if (!myLogEntryHashTable.ContainsKey(logEntry))
		{
			Lock.DatabaseConfiguration.Exit();
			return LogResult.InvalidConfiguration;
		}

		myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
			ref result,
			true,
			ref myLastErrorMessage);

		if (result == LogResult.Success)
		{
			result = InitTableAccessObjects(myAccess.Connection);

			if (result == LogResult.Success)
			{
				try
				{
					myAccess.Connection.BeginTransaction();
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
					myLastErrorMessage = e.Message;
					result = LogResult.TransactionFailed;
				}

				if (result == LogResult.Success)
				{
					try
					{
						result = logEntryObject.InsertRow(LogEntryStatus.Unconfirmed);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.InsertFailed;
					}

					try
					{
						if (result == LogResult.Success)
						{
							// The ID is read before the commit. If the commit then throws, the
							// result becomes InsertFailed while logEntry_ID keeps that value.
							logEntry_ID = logEntryObject.Record_ID;
							myAccess.Connection.CommitTransaction();
						}
						else
						{
							myAccess.Connection.RollbackTransaction();
						}
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.InsertFailed;
					}
				}
			}
		}

		// Any failing step, including opening the connection or initializing the tables, is
		// reported as ConnectionFailure under the connection state lock, which is nested inside
		// the configuration lock.
		lock (Lock.DbConnectState)
		{
			Lock.DbConnectState.Init();

			if (result != LogResult.Success)
				LogDatabaseConfiguration.s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);

			Lock.DbConnectState.Exit();
		}

		Lock.DatabaseConfiguration.Exit();
	}

	if (result != LogResult.Success)
		ErrorMessage = myLastErrorMessage;

	return result;
}

		/// <summary>
		/// Changes the object ID stored for a logged object in one transaction, after checking that
		/// logEntry is registered on this instance. Unlike InsertLogEntry, the ConnectionFailure
		/// report sits inside the connection-success branch, so it is not sent when OpenConnection
		/// itself fails.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogWriter")]
public LogResult UpdateObjectId(
	ILogEntry logEntry,
	ILogObject logObject,
	string objectId,
	ref string ErrorMessage)
{
	ErrorMessage = "";
	myLastErrorMessage = "";

	LogResult result = LogResult.Success;

	if (logEntry == null || logObject == null || objectId == null)
		return LogResult.InvalidParameter;

	ObjectRecord logObjectObject = (ObjectRecord) logObject;
	if (logObjectObject == null)
		return LogResult.InvalidParameter;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		if (!myLogEntryHashTable.ContainsKey(logEntry))
		{
			Lock.DatabaseConfiguration.Exit();
			return LogResult.InvalidConfiguration;
		}

		myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
			ref result,
			true,
			ref myLastErrorMessage);

		if (result == LogResult.Success)
		{
			result = InitTableAccessObjects(myAccess.Connection);

			if (result == LogResult.Success)
			{
				try
				{
					myAccess.Connection.BeginTransaction();
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
					myLastErrorMessage = e.Message;
					result = LogResult.TransactionFailed;
				}

				if (result == LogResult.Success)
				{
					try
					{
						result = logObjectObject.UpdateObjectId(objectId, ref myLastErrorMessage);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.UpdateFailed;
					}

					try
					{
						if (result == LogResult.Success)
						{
							myAccess.Connection.CommitTransaction();
						}
						else
						{
							myAccess.Connection.RollbackTransaction();
						}
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.UpdateFailed;
					}
				}
			}

			lock (Lock.DbConnectState)
			{
				Lock.DbConnectState.Init();

				if (result != LogResult.Success)
					LogDatabaseConfiguration.s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);

				Lock.DbConnectState.Exit();
			}
		}

		Lock.DatabaseConfiguration.Exit();
	}

	if (result != LogResult.Success)
		ErrorMessage = myLastErrorMessage;

	return result;
}

		/// <summary>
		/// Sets a registered entry's status, for example replacing the Unconfirmed value written by
		/// InsertLogEntry, in one transaction. It follows InsertLogEntry's steps, but exceptions
		/// from the update or the commit become UpdateFailed.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogWriter")]
public LogResult UpdateLogEntryStatus(
	ILogEntry logEntry,
	LogEntryStatus logEntryStatus,
	ref string ErrorMessage)
{
	ErrorMessage = "";
	myLastErrorMessage = "";

	LogResult result = LogResult.Success;

	if (logEntry == null)
		return LogResult.InvalidParameter;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		if (!myLogEntryHashTable.ContainsKey(logEntry))
		{
			Lock.DatabaseConfiguration.Exit();
			return LogResult.InvalidConfiguration;
		}

		myAccess.Connection = LogDatabaseConfiguration.OpenConnection(
			ref result,
			true,
			ref myLastErrorMessage);

		if (result == LogResult.Success)
		{
			result = InitTableAccessObjects(myAccess.Connection);

			if (result == LogResult.Success)
			{
				try
				{
					myAccess.Connection.BeginTransaction();
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
					myLastErrorMessage = e.Message;
					result = LogResult.TransactionFailed;
				}

				if (result == LogResult.Success)
				{
					try
					{
						result = ((LogEntryRecord) logEntry).UpdateStatus(logEntryStatus, ref myLastErrorMessage);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.UpdateFailed;
					}

					try
					{
						if (result == LogResult.Success)
						{
							myAccess.Connection.CommitTransaction();
						}
						else
						{
							myAccess.Connection.RollbackTransaction();
						}
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						result = LogResult.UpdateFailed;
					}
				}
			}
		}

		lock (Lock.DbConnectState)
		{
			Lock.DbConnectState.Init();

			if (result != LogResult.Success)
				LogDatabaseConfiguration.s_DatabaseConnection.OnConnectionEvent(DbConnectEvent.ConnectionFailure, ErrorMessage);

			Lock.DbConnectState.Exit();
		}

		Lock.DatabaseConfiguration.Exit();
	}

	if (result != LogResult.Success)
		ErrorMessage = myLastErrorMessage;

	return result;
}

		/// <summary>
		/// Unregisters and disposes an entry; a null or unknown entry is ignored. When the count of
		/// registered entries drops to 0, the disconnect timer starts, and CreateLogEntry stops it
		/// again.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogWriter")]
public void DisposeLogEntry(ILogEntry logEntry)
{
	myLastErrorMessage = "";

	if (logEntry == null)
		return;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		if (myLogEntryHashTable.ContainsKey(logEntry))
		{
			myLogEntryHashTable.Remove(logEntry);

			((LogEntryRecord) logEntry).Dispose();

			if (myLogEntryHashTable.Count == 0)
			{
				LogDatabaseConfiguration.StartDisconnectTimer();
			}
		}

		Lock.DatabaseConfiguration.Exit();
	}
}

/// <summary>
/// Deletes every row of the named table with the given command, inside whatever transaction that
/// command carries. An exception becomes ClearTableFailed, with its message in ErrorMessage.
/// </summary>
private static LogResult ClearTable(
	DbCommand Command,
	string TableName,
	ref string ErrorMessage)
{
	ErrorMessage = "";

	Command.CommandText = "DELETE FROM " +
		TableName;

	try
	{
		Command.ExecuteNonQuery();
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
		ErrorMessage = e.Message;
		return LogResult.ClearTableFailed;
	}

	return LogResult.Success;
}

		/// <summary>
		/// Empties the three log tables of the database described by the arguments, then writes one
		/// LogCleared entry for the given user and host, all in one transaction. farmName replaces
		/// LogDatabaseConfiguration.FarmName for the duration of the call and is restored at the
		/// end. A failure in the delete or insert steps rolls them all back.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogAdministration")]
public LogResult ClearLog(
	string farmName,
	long siteId,
	string logOnUserName,
	string logOnUserId,
	string logOnHostName,
	string logOnHostId,
	LogDatabaseType databaseType,
	LogAuthenticationMode authenticationMode,
	string userId,
	string password,
	string connectText,
	ref string ErrorMessage)
{
	ErrorMessage = "";
	myLastErrorMessage = "";

	LogResult result = LogResult.Success;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		string oldFarmName = LogDatabaseConfiguration.FarmName;
		LogDatabaseConfiguration.FarmName = farmName;

		DatabaseConnection Connection = null;
		DbCommand DeleteCommand = null;
		TableAccessLogEntry logEntryAccess = null;
		TableAccessObject objectAccess = null;
		TableAccessReferenceList referenceListAccess = null;
		int NumRowsAffected;
		DataTable Table = null;
		LogEntryRecord LogEntryObject = null;
		DbCommand InsertCommand = null;
		DbDataAdapter DataAdapter = null;
		DataRow Row = null;

		// connectText is passed by reference, so it may be rewritten here before both connection
		// attempts use it.
		result = LogDatabaseConfiguration.VerifyAndCreateConnectString(
			databaseType,
			authenticationMode,
			userId,
			password,
			ref connectText);

		if (result == LogResult.Success)
		{
			// The first attempt uses NewCredentials impersonation. Network impersonation is tried
			// only when that attempt fails.
			result = LogDatabaseConfiguration.OpenConnection(
				ImpersonationMode.NewCredentials,
				databaseType,
				authenticationMode,
				userId,
				password,
				connectText,
				ref Connection,
				ref myLastErrorMessage);

			if (result != LogResult.Success)
			{
				result = LogDatabaseConfiguration.OpenConnection(
					ImpersonationMode.Network,
					databaseType,
					authenticationMode,
					userId,
					password,
					connectText,
					ref Connection,
					ref myLastErrorMessage);
			}
		}

		// These table access objects are separate from this instance's wrapper, so clearing the
		// log leaves the wrapper and its init flag untouched.
		if (result == LogResult.Success)
		{
			logEntryAccess = new TableAccessLogEntry();
			if (logEntryAccess == null)
				result = LogResult.InternalError;
			else
				objectAccess = new TableAccessObject();
			if (objectAccess == null)
				result = LogResult.InternalError;
			else
				referenceListAccess = new TableAccessReferenceList();
			if (referenceListAccess == null)
				result = LogResult.InternalError;
		}

		if (result == LogResult.Success)
		{
			logEntryAccess.TableNamePrefix = myTableNamePrefix;
			objectAccess.TableNamePrefix = myTableNamePrefix;
			referenceListAccess.TableNamePrefix = myTableNamePrefix;

			logEntryAccess.Connection = Connection;
			objectAccess.Connection = Connection;
			referenceListAccess.Connection = Connection;

			// Only the log entry table needs its columns defined, because it receives the insert
			// below. The other two access objects are used only for their table names.
			result = logEntryAccess.AddColumnsToTableDefinition();
		}

		if (result == LogResult.Success)
		{
			// OnClearLog runs in a transaction that is always rolled back. Only its result decides
			// whether the clear goes ahead.
			Connection.BeginTransaction();

			result = Connection.OnClearLog(
				logEntryAccess,
				ref myLastErrorMessage);

			Connection.RollbackTransaction();
		}

		if (result == LogResult.Success)
		{
			DeleteCommand = Connection.CreateCommand("");

			if (DeleteCommand == null)
				result = LogResult.InternalError;
		}

		if (result == LogResult.Success)
		{
			try
			{
				Connection.BeginTransaction();

				DeleteCommand.Transaction = Connection.GetTransaction();
				DeleteCommand.Connection = Connection.myDbConnection;

				// Deletes from the tables in a fixed order: reference lists, then objects, then
				// log entries. The first failure skips the remaining deletes, and the rollback
				// below restores any table already emptied.
				result = ClearTable(
					DeleteCommand,
					referenceListAccess.GetDatabaseTableName(),
					ref myLastErrorMessage);

				if (result == LogResult.Success)
				{
					result = ClearTable(
						DeleteCommand,
						objectAccess.GetDatabaseTableName(),
						ref myLastErrorMessage);
				}

				if (result == LogResult.Success)
				{
					result = ClearTable(
						DeleteCommand,
						logEntryAccess.GetDatabaseTableName(),
						ref myLastErrorMessage);
				}

				NumRowsAffected = 0;

				Table = null;
				LogEntryObject = null;
				InsertCommand = null;
				DataAdapter = null;

				if (result == LogResult.Success)
				{
					// Builds a one-row DataTable with the log entry columns, fills the row from a
					// new LogCleared record and sends it through a data adapter whose
					// InsertCommand shares the open transaction.
					Table = new DataTable();
					Table.Locale = CultureInfo.InvariantCulture;
					logEntryAccess.AddDataTableColumns(ref Table);

					Row = Table.NewRow();
					Table.Rows.Add(Row);

					LogEntryObject = new LogEntryRecord();
					LogEntryObject.Init(
						this,
						LogEventType.LogCleared,
						logOnUserName,
						logOnUserId,
						logOnHostName,
						logOnHostId);

					LogEntryObject.UpdateRowData(ref Row, TableAccess.GetSiteIdColumnName());

					InsertCommand = Connection.GetInsertCommand(logEntryAccess);
					InsertCommand.Transaction = Connection.GetTransaction();
					InsertCommand.Connection = Connection.myDbConnection;

					DataAdapter = Connection.CreateDataAdapter(
						"SELECT * FROM " +
						logEntryAccess.GetDatabaseTableName());

					DataAdapter.InsertCommand = InsertCommand;

					try
					{
						// Update sends the single added row through InsertCommand. An exception is
						// counted as zero rows written.
						NumRowsAffected = DataAdapter.Update(Table);
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
						myLastErrorMessage = e.Message;
						NumRowsAffected = 0;
					}

					// Exactly one row must be written. One row gives Success; zero gives
					// InsertFailed, which also rolls back the deletes.
					if (NumRowsAffected == 1)
					{
						result = LogResult.Success;
					}
					else
					{
						result = LogResult.InsertFailed;
					}
				}

				if (result == LogResult.Success)
					Connection.CommitTransaction();
				else
					Connection.RollbackTransaction();

				if (LogEntryObject != null)
					LogEntryObject.Dispose();

				if (Table != null)
					Table.Dispose();
				if (InsertCommand != null)
					InsertCommand.Dispose();
				if (DataAdapter != null)
					DataAdapter.Dispose();
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(Thread.CurrentThread.ManagedThreadId.ToString() + ": " + e);
				myLastErrorMessage = e.Message;
				result = LogResult.TransactionFailed;
			}
		}

		// Runs on every path and releases the command, the three table access objects and the
		// connection opened for this call.
		if (DeleteCommand != null)
			DeleteCommand.Dispose();

		if (logEntryAccess != null)
			logEntryAccess.Close();
		if (objectAccess != null)
			objectAccess.Close();
		if (referenceListAccess != null)
			referenceListAccess.Close();

		if (Connection != null)
			Connection.CloseConnection(false);

		// Restores the farm name saved on entry, once the configuration changes made for this call
		// are no longer needed.
		LogDatabaseConfiguration.FarmName = oldFarmName;

		Lock.DatabaseConfiguration.Exit();
	}

	if (result != LogResult.Success)
		ErrorMessage = myLastErrorMessage;

	return result;
}

		/// <summary>
		/// Validates the given settings and runs TestConnectionTask with this instance's prefix.
		/// The farm name is switched for the call and restored afterwards.
		/// </summary>
		[ComVisible(true)]
		[SecurityRole("ObrotroLogAdministration")]
public LogResult TestConnection(
	string farmName,
	LogDatabaseType databaseType,
	LogAuthenticationMode authenticationMode,
	string userId,
	string password,
	string connectText,
	ref string ErrorMessage)
{
	ErrorMessage = "";
	myLastErrorMessage = "";

	LogResult result = LogResult.Success;

	lock (Lock.DatabaseConfiguration)
	{
		Lock.DatabaseConfiguration.Init();

		string oldFarmName = LogDatabaseConfiguration.FarmName;
		LogDatabaseConfiguration.FarmName = farmName;

		result = LogDatabaseConfiguration.VerifyAndCreateConnectString(
			databaseType,
			authenticationMode,
			userId,
			password,
			ref connectText);

		if (result == LogResult.Success)
		{
			result = LogDatabaseConfiguration.TestConnectionTask(
				myTableNamePrefix,
				databaseType,
				authenticationMode,
				userId,
				password,
				connectText,
				ref myLastErrorMessage);
		}

		LogDatabaseConfiguration.FarmName = oldFarmName;

		Lock.DatabaseConfiguration.Exit();
	}

	if (result != LogResult.Success)
		ErrorMessage = myLastErrorMessage;

	return result;
}

/// <summary>
/// Closes the table access objects of every registered wrapper across all instances. An exception
/// is traced and swallowed, which also ends the loop, so later wrappers stay open.
/// </summary>
internal static void CloseAllTableAccessObjects()
{
	try
	{
		AccessWrapper access;

		// close all access objects
		foreach (object hashValue in s_AccessHashTable.Values)
		{
			access = (AccessWrapper) hashValue;
			if (access != null)
				access.CloseTableAccessObjects();
		}
	}
	catch (Exception e)
	{
		System.Diagnostics.Trace.Write(e);
	}
}
/// <summary>
/// Schema used when Init receives "". Its root PropertyList has an optional Version and any number
/// of Property elements, each holding one or two ValueList elements, and each ValueList holds one
/// or more Value entries. A Value holds exactly one typed item: a resource ID, a date, a duration,
/// a number, a boolean, a string of at most 1024 characters, or a ValGrid of optional row names,
/// column names and cells addressed by ColumnIndex and RowIndex.
/// </summary>
private const string defaultXsdSchemaCode = 
"<?xml version=\"1.0\" encoding=\"utf-16\"?>" +
"<xs:schema id=\"PropertyList\" xmlns=\"\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">" +
"<xs:element name=\"PropertyList\">" +
"<xs:complexType>" +
"<xs:choice>" +
"<xs:element name=\"Property\" minOccurs=\"0\" maxOccurs=\"unbounded\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"ValueList\" minOccurs=\"1\" maxOccurs=\"2\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"Value\" minOccurs=\"1\" maxOccurs=\"unbounded\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:choice minOccurs=\"1\" maxOccurs=\"1\">" +
"<xs:element name=\"ValResID\" type=\"xs:int\" />" +
"<xs:element name=\"ValDateTime\" type=\"xs:dateTime\" />" +
"<xs:element name=\"ValDuration\" type=\"xs:duration\" />" +
"<xs:element name=\"ValDouble\" type=\"xs:double\" />" +
"<xs:element name=\"ValDecimal\" type=\"xs:decimal\" />" +
"<xs:element name=\"ValInteger\" type=\"xs:integer\" />" +
"<xs:element name=\"ValBoolean\" type=\"xs:boolean\" />" +
"<xs:element name=\"ValStr\">" +
"<xs:simpleType>" +
"<xs:restriction base=\"xs:string\">" +
"<xs:maxLength value=\"1024\" />" +
"</xs:restriction>" +
"</xs:simpleType>" +
"</xs:element>" +
"<xs:element name=\"ValGrid\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"RowNameList\" minOccurs=\"0\" maxOccurs=\"1\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"RowNameResId\" type=\"xs:int\" maxOccurs=\"unbounded\" />" +
"</xs:sequence>" +
"</xs:complexType>" +
"</xs:element>" +
"<xs:element name=\"ColumnNameList\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"ColumnNameResId\" type=\"xs:int\" maxOccurs=\"unbounded\" />" +
"</xs:sequence>" +
"</xs:complexType>" +
"</xs:element>" +
"<xs:element name=\"CellValueList\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:element name=\"CellValue\" maxOccurs=\"unbounded\">" +
"<xs:complexType>" +
"<xs:sequence>" +
"<xs:choice minOccurs=\"1\" maxOccurs=\"1\">" +
"<xs:element name=\"ValResID\" type=\"xs:int\" />" +
"<xs:element name=\"ValStr\">" +
"<xs:simpleType>" +
"<xs:restriction base=\"xs:string\">" +
"<xs:maxLength value=\"1024\" />" +
"</xs:restriction>" +
"</xs:simpleType>" +
"</xs:element>" +
"<xs:element name=\"ValDateTime\" type=\"xs:dateTime\" />" +
"<xs:element name=\"ValDuration\" type=\"xs:duration\" />" +
"<xs:element name=\"ValDouble\" type=\"xs:double\" />" +
"<xs:element name=\"ValDecimal\" type=\"xs:decimal\" />" +
"<xs:element name=\"ValInteger\" type=\"xs:integer\" />" +
"<xs:element name=\"ValBoolean\" type=\"xs:boolean\" />" +
"</xs:choice>" +
"</xs:sequence>" +
"<xs:attribute name=\"ColumnIndex\" type=\"xs:int\" />" +
"<xs:attribute name=\"RowIndex\" type=\"xs:int\" />" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:sequence>" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:sequence>" +
"<xs:attribute name=\"CaptionResId\" type=\"xs:int\" />" +
"<xs:attribute name=\"numColumns\" type=\"xs:int\" />" +
"<xs:attribute name=\"numRows\" type=\"xs:int\" />" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:choice>" +
"</xs:sequence>" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:sequence>" +
"<xs:attribute name=\"Original\" type=\"xs:boolean\" />" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:sequence>" +
"<xs:attribute name=\"NameResID\" type=\"xs:int\" />" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:choice>" +
"<xs:attribute name=\"Version\" type=\"xs:int\" />" +
"</xs:complexType>" +
"</xs:element>" +
"</xs:schema>";
/// <summary>
/// Passed by reference into helpers and connection calls, so any step may overwrite it.
/// </summary>
private string myLastErrorMessage;
/// <summary>
/// Set by Init. It is used when the table access objects are created and is passed to
/// TestConnectionTask and to the ClearLog table objects.
/// </summary>
private string myTableNamePrefix;
/// <summary>
/// Holds this instance's table access objects, current connection and init flag; the same object is
/// registered in s_AccessHashTable.
/// </summary>
private AccessWrapper myAccess;
/// <summary>
/// Holds the entries created by this instance and not yet disposed, each as both key and value.
/// Insert and update calls accept only these entries, and the count drives the disconnect timer.
/// </summary>
private Hashtable myLogEntryHashTable;
/// <summary>
/// Compiled property list schema, or null; it is read and written under
/// Lock.PropertyListSchemaState.
/// </summary>
private XmlSchema mySchema;
/// <summary>
/// XSD text last given to Init, or the default schema when that text was empty.
/// </summary>
private string mySchemaCode;
/// <summary>
/// Last validation message from SchemaValidationEventHandler; CompileSchema clears it before each
/// read.
/// </summary>
private string mySchemaValidationError;
/// <summary>
/// Raised by the validation handler and checked by CompileSchema after reading; it is reset at the
/// start of each compile.
/// </summary>
private bool mySchemaValidationFailed;
}

} // namespace SolreLor
