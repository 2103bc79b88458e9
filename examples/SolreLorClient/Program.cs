/*
 * Drives the logging service's objects in a fixed order against one farm database: the
 * configuration object records the database, then the log source is initialized, tests the
 * connection, builds an entry with one object in memory and inserts it. Only when the insert
 * succeeds does it update the entry and read it back by the id the insert returned. Each call's
 * LogResult goes through Print, so every step's outcome shows even after an earlier failure, and
 * the entry is disposed and the log cleared whatever the insert returned.
 */
using System;
using SolreLor;

// Does what a COM client of the logging service does: configures the farm's log database, tests
// the connection, writes one log entry with an object and a reference list, reads it back and
// clears the log. Usage: SolreLorClient.exe [server]  (SQL Server, default: localhost)
class Program
{
    const string FarmName = "ExampleFarm";
    const string UserId = "farmlog";
    const string Password = "Example#Pw1";

    static int Main(string[] args)
    {
        // The first argument, or localhost, becomes the data source, so "SolreLorClient.exe db1"
        // gives "Data Source=db1;Initial Catalog=FarmLog;Connect Timeout=5". The same text, farm
        // name and credentials go to the configuration, the connection test and ClearLog, so all
        // three name one database.
        string connectText = "Data Source=" + (args.Length > 0 ? args[0] : "localhost") + ";Initial Catalog=FarmLog;Connect Timeout=5";
        // Print reads error.Length, so error starts as an empty string rather than null.
        string error = "";

        LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();
        Print("SetDatabaseConfiguration", configuration.SetDatabaseConfiguration(FarmName, 1, LogDatabaseType.SQLServer,
            LogAuthenticationMode.Native, UserId, Password, connectText), "");
        Console.WriteLine("IsDatabaseConfigured: " + configuration.IsDatabaseConfigured());

        LogSourceObject logSource = new LogSourceObject();
        Print("Init", logSource.Init("CfgLog_", ""), "");

        LogResult result = logSource.TestConnection(FarmName, LogDatabaseType.SQLServer, LogAuthenticationMode.Native,
            UserId, Password, connectText, ref error);
        Print("TestConnection", result, error);

        ILogEntry logEntry = logSource.CreateLogEntry("admin", "S-1-5-21-1-1-1-500", "console", "S-1-5-21-1-1-1", out result);
        Print("CreateLogEntry", result, "");
        // The object is made from the entry, and its property list and reference list are set
        // before InsertLogEntry, which is given only the entry.
        ILogObject logObject = logEntry.CreateLogObject(LogAdminTaskType.Modify, 3, "Server01", "{server-01}", 1201, out result);
        Print("CreateLogObject", result, "");
        Print("SetPropertyList", logObject.SetPropertyList(
            "<PropertyList Version=\"1\"><Property NameResID=\"12\"><ValueList Original=\"true\"><Value><ValStr>old</ValStr></Value></ValueList>" +
            "<ValueList Original=\"false\"><Value><ValStr>new</ValStr></Value></ValueList></Property></PropertyList>"), "");
        Print("AddReferenceList", logObject.AddReferenceList(5, false, "Zone1", "{zone-1}", "Zone2\\Zone3", "{zone-2}\\{zone-3}", 1301, "Zone1", 1302), "");

        long logEntryId;
        // The id returned here is the one GetLogEntryData later uses to find the entry again.
        result = logSource.InsertLogEntry(logEntry, out logEntryId, ref error);
        Print("InsertLogEntry (id " + logEntryId + ")", result, error);
        // The update and the read-back need the row the insert made, so they run only on Success.
        if (result == LogResult.Success)
        {
            Print("UpdateObjectId", logSource.UpdateObjectId(logEntry, logObject, "{server-01-new}", ref error), error);
            Print("UpdateLogEntryStatus", logSource.UpdateLogEntryStatus(logEntry, LogEntryStatus.Success, ref error), error);

            LogEventType eventType; DateTime when; string user, userSid, host, hostSid, writer, writerSid; LogEntryStatus status; long[] objectIds;
            result = logSource.GetLogEntryData("", "", logEntryId, out eventType, out when, out user, out userSid, out host, out hostSid,
                out writer, out writerSid, out status, out objectIds);
            Print("GetLogEntryData", result, "");
            if (result == LogResult.Success)
            {
                Console.WriteLine("  " + eventType + " " + when + " by " + user + " on " + host + ", " + status + ", objects: " + objectIds.Length);
                // Each object id leads to GetObjectData, and each of its reference list ids leads
                // to GetReferenceListData, so the entry is walked from objects down to reference
                // lists; type is reused as an out value by both calls.
                foreach (long objectId in objectIds)
                {
                    LogAdminTaskType task; long type, formatResId; string name, uid, propertyList; long[] referenceListIds;
                    Print("GetObjectData", logSource.GetObjectData("", "", objectId, out task, out type, out name, out uid, out propertyList,
                        out formatResId, out referenceListIds), "");
                    Console.WriteLine("  " + task + " " + name + " " + uid + ", reference lists: " + referenceListIds.Length);
                    foreach (long referenceListId in referenceListIds)
                    {
                        bool single; string namesOriginal, idsOriginal, namesAdded, idsAdded, namesRemoved; long added, removed;
                        Print("GetReferenceListData", logSource.GetReferenceListData("", "", referenceListId, out type, out single,
                            out namesOriginal, out idsOriginal, out namesAdded, out idsAdded, out added, out namesRemoved, out removed), "");
                        Console.WriteLine("  added " + namesAdded + ", removed " + namesRemoved);
                    }
                }
            }
        }
        // This runs whether or not the insert succeeded.
        logSource.DisposeLogEntry(logEntry);

        // ClearLog takes the full database settings again instead of relying on those given to
        // SetDatabaseConfiguration.
        result = logSource.ClearLog(FarmName, 1, "admin", "S-1-5-21-1-1-1-500", "console", "S-1-5-21-1-1-1",
            LogDatabaseType.SQLServer, LogAuthenticationMode.Native, UserId, Password, connectText, ref error);
        Print("ClearLog", result, error);

        // A failed connection leaves the service's reconnect thread retrying, as it does in the
        // service's host process; the example ends here.
        Environment.Exit(0);
        return 0;
    }

    static void Print(string call, LogResult result, string error)
    {
        // The error text is added in parentheses only when it is non-empty, so Print("ClearLog",
        // result, "") prints just ">> ClearLog: " and the result's name.
        Console.WriteLine(">> " + call + ": " + result + (error.Length > 0 ? " (" + error + ")" : ""));
    }
}
