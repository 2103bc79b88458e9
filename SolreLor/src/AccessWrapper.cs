/*
 * Builds and tears down three table-access objects: one for log entries, one for objects and one
 * for reference lists. Creation gives all three the same log source, table name prefix and
 * connection, and chains them by parent type name. It then has each add its columns to its table
 * definition. Closing releases them and resets the flags, so the next creation starts fresh.
 */
namespace SolreLor
{
	/// <summary>
	/// This class is used to set up all DatabaseSupport objects
	/// </summary>
	internal class AccessWrapper
	{
		private DatabaseConnection myDatabaseConnection;	//database connection
		private bool myObjectsCreated;	// TRUE after CreateTableAccessObjects has been called successfully.
		/// <summary>
		/// Not set by CreateTableAccessObjects; it changes only through the property and is cleared
		/// by CloseTableAccessObjects.
		/// </summary>
		private bool myObjectsInitialized;
	    
		// DatabaseSupport objects
		private TableAccessLogEntry myLogEntryAccess;
		private TableAccessObject myObjectAccess;
		private TableAccessReferenceList myReferenceListAccess;
	    
		internal AccessWrapper()
		{
			myDatabaseConnection = null;

			myObjectsCreated = false;
			myObjectsInitialized = false;

			myLogEntryAccess = null;
			myObjectAccess = null;
			myReferenceListAccess = null;
		}

		internal bool ObjectsInitialized
		{
			get { return myObjectsInitialized; }
			set { myObjectsInitialized = value; }
		}

		internal DatabaseConnection Connection
		{
			get { return myDatabaseConnection; }
			set { myDatabaseConnection = value; }
		}

		// Following properties provide access to DatabaseSupport objects

		internal TableAccessLogEntry LogEntryAccess
		{
			get { return myLogEntryAccess; }
		}

		internal TableAccessObject ObjectAccess
		{
			get { return myObjectAccess; }
		}

		internal TableAccessReferenceList ReferenceListAccess
		{
			get { return myReferenceListAccess; }
		}

		/// <summary>
		/// Once a creation has succeeded, later calls return Success at once and keep the first
		/// prefix and connection. The connection passed in goes only to the three objects; the
		/// wrapper's own Connection property is left unchanged.
		/// </summary>
		internal LogResult CreateTableAccessObjects(LogSourceObject logSource, DatabaseConnection Connection, string TableNamePrefix)
		{
			if(myObjectsCreated)
				return LogResult.Success;

			// Create DatabaseSupport objects
			myLogEntryAccess = new TableAccessLogEntry();
			myObjectAccess = new TableAccessObject();
			myReferenceListAccess = new TableAccessReferenceList() ;

			myLogEntryAccess.LogSource = logSource;
			myObjectAccess.LogSource = logSource;
			myReferenceListAccess.LogSource = logSource;

			myLogEntryAccess.TableNamePrefix = TableNamePrefix;
			myObjectAccess.TableNamePrefix = TableNamePrefix;
			myReferenceListAccess.TableNamePrefix = TableNamePrefix;

			// Set object hierarchy
			myLogEntryAccess.ParentTypeName = "";
			myObjectAccess.ParentTypeName = myLogEntryAccess.GetTypeName();
			myReferenceListAccess.ParentTypeName = myObjectAccess.GetTypeName();

			// Assign Connection
			myLogEntryAccess.Connection = Connection;
			myObjectAccess.Connection = Connection;
			myReferenceListAccess.Connection = Connection;

			// Add columns to table definitions
			LogResult logResult = myLogEntryAccess.AddColumnsToTableDefinition();
			if (logResult != LogResult.Success)
			{
				return logResult;
			}

			logResult = myObjectAccess.AddColumnsToTableDefinition();
			if (logResult != LogResult.Success)
			{
				return logResult;
			}

			logResult = myReferenceListAccess.AddColumnsToTableDefinition();
			if (logResult != LogResult.Success)
			{
				return logResult;
			}

			myObjectsCreated = true;
			return LogResult.Success;
		}

		/// <summary>
		/// Closes whichever objects exist, so it also works after a failed creation, then clears
		/// both flags.
		/// </summary>
		internal void CloseTableAccessObjects()
		{
			if (myLogEntryAccess != null)
			{
				myLogEntryAccess.Close();
				myLogEntryAccess = null;
			}
			if (myObjectAccess != null)
			{
				myObjectAccess.Close();
				myObjectAccess = null;
			}
			if (myReferenceListAccess != null)
			{
				myReferenceListAccess.Close();
				myReferenceListAccess = null;
			}
			myDatabaseConnection = null;
			myObjectsCreated = false;
			myObjectsInitialized = false;
		}


	}	// End class
}
