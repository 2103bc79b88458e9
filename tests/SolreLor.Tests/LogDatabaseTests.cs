using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SolreLor;
using Xunit;

namespace SolreLor.Tests
{
    /// <summary>
    /// The SQL Server stand-in (stubs/SqlServer), started as a program (mono SqlServer.exe port) on a free port of
    /// this machine; it is ready once it prints that it listens.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process myProcess;
        private readonly int myPort;

        public StandInServer()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped again so the
            // server process can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            myPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The executable path is quoted so a base directory with spaces stays one argument.
            // The port is the only other argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe") + "\" " + myPort);
            // Standard output can only be redirected when the shell is not used.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            myProcess = Process.Start(info);
            // Blocks until the server's first line, so no test connects before it listens.
            myProcess.StandardOutput.ReadLine();    // listening
        }

        public string ConnectText(string catalog)
        {
            // "localhost,port" is SQL Server's host,port form. Connect Timeout is in seconds.
            return "Data Source=localhost," + myPort + ";Initial Catalog=" + catalog + ";Connect Timeout=5";
        }

        public void Dispose()
        {
            // xUnit disposes this fixture once, after every test of the class has used the same
            // server.
            myProcess.Kill();
            myProcess.Dispose();
        }
    }

    // The service's own entry points against the stand-in, as a COM client calls them.
    public class LogDatabaseTests : IClassFixture<StandInServer>
    {
        private const string Farm = "TestFarm";
        private readonly StandInServer myServer;

        public LogDatabaseTests(StandInServer server)
        {
            myServer = server;
        }

        // Configures the farm's log database in the catalog and writes one entry (which creates the tables and
        // procedures); the entry's object and reference list come back through the returned objects.
        private LogSourceObject WriteEntry(string catalog, out ILogEntry logEntry, out ILogObject logObject, out long logEntryId)
        {
            LogDatabaseConfiguration configuration = new LogDatabaseConfiguration();
            Assert.Equal(LogResult.Success, configuration.SetDatabaseConfiguration(
                Farm, 1, LogDatabaseType.SQLServer, LogAuthenticationMode.Native, "farmlog", "pw", myServer.ConnectText(catalog)));
            LogSourceObject logSource = new LogSourceObject();
            // "CfgLog_" is the table prefix; SqlTextTests expects the same prefix.
            Assert.Equal(LogResult.Success, logSource.Init("CfgLog_", ""));

            LogResult result;
            logEntry = logSource.CreateLogEntry("admin", "S-1-5-21-1-500", "console", "S-1-5-21-1", out result);
            logObject = logEntry.CreateLogObject(LogAdminTaskType.Create, 3, "Server01", "{1}", 1201, out result);
            // Adds "Zone2" as 1301 and removes "Zone1" as 1302, as GetReferenceListData reads back
            // below.
            Assert.Equal(LogResult.Success, logObject.AddReferenceList(5, false, "", "", "Zone2", "{2}", 1301, "Zone1", 1302));
            string error = "";
            Assert.Equal(LogResult.Success, logSource.InsertLogEntry(logEntry, out logEntryId, ref error));
            return logSource;
        }

        [Fact]
        public void LogEntry_WrittenAndUpdated_IsReadBack()
        {
            ILogEntry logEntry;
            ILogObject logObject;
            long logEntryId;
            // Each test writes to its own catalog, so tests on the shared server never see each
            // other's rows.
            LogSourceObject logSource = WriteEntry("WriteRead", out logEntry, out logObject, out logEntryId);
            string error = "";
            // Replaces the uid "{1}" written above with "{1-new}", which GetObjectData must
            // return.
            Assert.Equal(LogResult.Success, logSource.UpdateObjectId(logEntry, logObject, "{1-new}", ref error));
            Assert.Equal(LogResult.Success, logSource.UpdateLogEntryStatus(logEntry, LogEntryStatus.Success, ref error));

            LogEventType eventType; DateTime when; string user, userSid, host, hostSid, writer, writerSid; LogEntryStatus status; long[] objectIds;
            Assert.Equal(LogResult.Success, logSource.GetLogEntryData("", "", logEntryId, out eventType, out when, out user, out userSid,
                out host, out hostSid, out writer, out writerSid, out status, out objectIds));
            // Comparing arrays reports every field at once when one differs.
            Assert.Equal(new object[] { LogEventType.LogEntryCreated, "admin", "console", LogEntryStatus.Success, 1 },
                new object[] { eventType, user, host, status, objectIds.Length });
            // The server stamps the time in UTC. Five minutes allows for clock skew and a slow
            // run.
            Assert.True(Math.Abs((DateTime.UtcNow - when).TotalMinutes) < 5);

            LogAdminTaskType task; long type, formatResId; string name, uid, propertyList; long[] referenceListIds;
            Assert.Equal(LogResult.Success, logSource.GetObjectData("", "", objectIds[0], out task, out type, out name, out uid,
                out propertyList, out formatResId, out referenceListIds));
            Assert.Equal(new object[] { LogAdminTaskType.Create, "Server01", "{1-new}", 1201L, 1 },
                new object[] { task, name, uid, formatResId, referenceListIds.Length });

            bool single; string namesOriginal, idsOriginal, namesAdded, idsAdded, namesRemoved; long added, removed;
            Assert.Equal(LogResult.Success, logSource.GetReferenceListData("", "", referenceListIds[0], out type, out single,
                out namesOriginal, out idsOriginal, out namesAdded, out idsAdded, out added, out namesRemoved, out removed));
            Assert.Equal(new object[] { "Zone2", "Zone1", 1301L, 1302L }, new object[] { namesAdded, namesRemoved, added, removed });
        }

        [Fact]
        public void TestConnection_CatalogOfAnotherFarm_ReportsFarmNameMismatch()
        {
            LogSourceObject logSource = WriteEntry("FarmCheck", out _, out _, out _);
            string error = "";

            // The catalog was written for TestFarm, so another farm name is refused while the
            // configured one passes.
            Assert.Equal(LogResult.FarmNameMismatch, logSource.TestConnection("OtherFarm", LogDatabaseType.SQLServer,
                LogAuthenticationMode.Native, "farmlog", "pw", myServer.ConnectText("FarmCheck"), ref error));
            Assert.Equal(LogResult.Success, logSource.TestConnection(Farm, LogDatabaseType.SQLServer,
                LogAuthenticationMode.Native, "farmlog", "pw", myServer.ConnectText("FarmCheck"), ref error));
        }
    }
}
