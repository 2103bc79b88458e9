using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using SolreLor;
using Xunit;

namespace SolreLor.Tests
{
    // The SQL each backend writes for the log tables, through the connection the service creates
    // for the database type and the table objects as the service sets them up.
    public class SqlTextTests
    {
        private const string Prefix = "CfgLog_";

        /// <summary>
        /// The table objects are built without a connection text; only the SQL they generate is
        /// checked.
        /// </summary>
        private static AccessWrapper CreateTables(LogDatabaseType databaseType)
        {
            AccessWrapper access = new AccessWrapper();
            DatabaseConnection connection = LogDatabaseConfiguration.CreateDatabaseConnection(databaseType);
            Assert.Equal(LogResult.Success, access.CreateTableAccessObjects(new LogSourceObject(), connection, Prefix));
            return access;
        }

        private static TableAccess[] Tables(AccessWrapper access)
        {
            // The three log tables, in the order the insert and procedure tests walk them.
            return new TableAccess[] { access.LogEntryAccess, access.ObjectAccess, access.ReferenceListAccess };
        }

        [Fact]
        public void CreateTable_SqlServer_NumbersRecordsAndStampsTimeOnTheServer()
        {
            AccessWrapper access = CreateTables(LogDatabaseType.SQLServer);

            // Compared exactly, spacing included. A column without IDENTITY keeps the empty slot
            // as a double space, e.g. "Integer  NOT NULL".
            Assert.Equal(
                "CREATE TABLE CfgLog_LogEntry (\n" +
                "   LogEntry_RecordID Integer IDENTITY NOT NULL,\n" +
                "   SiteId Integer  NOT NULL,\n" +
                "   LogEvent Integer  NOT NULL,\n" +
                "   DateTime DateTime  NOT NULL DEFAULT GETUTCDATE(),\n" +
                "   LogonUserName nvarchar(1024)  NOT NULL,\n" +
                "   LogonUserId nvarchar(1024)  NOT NULL,\n" +
                "   LogonHostName nvarchar(1024)  NOT NULL,\n" +
                "   LogonHostId nvarchar(1024)  NOT NULL,\n" +
                "   HostName nvarchar(1024)  NOT NULL,\n" +
                "   HostId nvarchar(1024)  NOT NULL,\n" +
                "   Status Integer  NOT NULL\n" +
                ")", access.LogEntryAccess.GetCreateTableCommandText());
            // The same column name has no IDENTITY in the Object table; only LogEntry numbers its
            // records.
            Assert.Contains("   LogEntry_RecordID Integer  NOT NULL,\n", access.ObjectAccess.GetCreateTableCommandText());
            Assert.Contains("   PropertyList ntext  NULL,\n", access.ObjectAccess.GetCreateTableCommandText());
        }

        [Fact]
        public void CreateTable_Oracle_LeavesNumberingToSequenceAndStampsUtc()
        {
            AccessWrapper access = CreateTables(LogDatabaseType.Oracle);
            string createText = access.LogEntryAccess.GetCreateTableCommandText();

            // Oracle also leaves the identity slot empty, which gives three spaces before NOT
            // NULL.
            Assert.StartsWith("CREATE TABLE CfgLog_LogEntry (\n   LogEntry_RecordID Integer   NOT NULL,\n", createText);
            // Oracle needs DEFAULT before NOT NULL, unlike the SQL Server order.
            Assert.Contains("   DateTime TIMESTAMP WITH TIME ZONE  DEFAULT SYS_EXTRACT_UTC(SYSTIMESTAMP) NOT NULL,\n", createText);
            Assert.Contains("   LogonUserName nvarchar2(1024)   NOT NULL,\n", createText);
            Assert.Contains("   ObjectNamesAdded nclob   NULL,\n", access.ReferenceListAccess.GetCreateTableCommandText());
            Assert.DoesNotContain("IDENTITY", createText);
        }

        // Every insert names each column the caller writes, in table order, with its parameter,
        // and closes both lists. SQL Server numbers the record itself; Oracle's trigger overwrites
        // the record id it is sent. Both leave the time stamp to the column's default.
        [Theory]
        [InlineData(LogDatabaseType.SQLServer, "@", false)]
        [InlineData(LogDatabaseType.Oracle, ":", true)]
        public void InsertCommand_NamesEveryWrittenColumnAndClosesTheLists(LogDatabaseType databaseType, string marker, bool sendsRecordId)
        {
            AccessWrapper access = CreateTables(databaseType);

            foreach (TableAccess table in Tables(access))
            {
                // Expected columns: time stamp columns are never sent. Identity columns are sent
                // only where the backend sends the record id (Oracle).
                List<string> written = table.GetColumns().Cast<TableColumn>()
                    .Where(column => !column.IsDbTimestamp() && (sendsRecordId || !column.IsIdentity()))
                    .Select(column => column.GetName()).ToList();
                // One connection object serves all three tables, so the LogEntry table's
                // connection builds every insert.
                DbCommand command = access.LogEntryAccess.Connection.GetInsertCommand(table);

                Assert.Equal(
                    "INSERT INTO " + table.GetTableName() + " (" + string.Join(",", written) + ")" +
                    " VALUES (" + string.Join(",", written.Select(name => marker + name)) + ")",
                    command.CommandText);
                // Parameter names carry the backend's marker, e.g. "@SiteId" on SQL Server and
                // ":SiteId" on Oracle.
                Assert.Equal(written.Select(name => marker + name), command.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
                // SourceColumn carries the bare column name, without the marker.
                Assert.Equal(written, command.Parameters.Cast<DbParameter>().Select(p => p.SourceColumn));
            }
        }

        // The procedures the connection creates use the tables' columns by name.
        [Theory]
        [InlineData(LogDatabaseType.SQLServer)]
        [InlineData(LogDatabaseType.Oracle)]
        public void Procedures_UseOnlyColumnsTheTablesHave(LogDatabaseType databaseType)
        {
            AccessWrapper access = CreateTables(databaseType);
            DatabaseConnection connection = access.LogEntryAccess.Connection;
            // Keyed by prefixed name, e.g. "CfgLog_Object", as the procedure text qualifies
            // columns.
            Dictionary<string, TableAccess> tables = Tables(access).ToDictionary(table => table.GetTableName());

            string procedureText = connection.GetProcedureCodeFor_UpdateObjUid(Prefix) + connection.GetProcedureCodeFor_UpdateStatus(Prefix) +
                connection.GetProcedureCodeFor_GetLogEntries(Prefix) + connection.GetProcedureCodeFor_GetLogObjects(Prefix) +
                connection.GetProcedureCodeFor_GetLogRefs(Prefix) + connection.GetProcedureCodeFor_GetRefsByKeys(Prefix) +
                connection.GetProcedureCodeFor_GetCounts(Prefix);

            // Only qualified references such as "CfgLog_Object.Name" are checked; bare column
            // names are not.
            MatchCollection references = Regex.Matches(procedureText, Prefix + @"(LogEntry|Object|ReferenceList)\.(\w+)");
            // Without this, a pattern that matched nothing would let the loop pass without
            // checking anything.
            Assert.NotEmpty(references);
            foreach (Match reference in references)
            {
                // The matched text is the failure message, naming the unknown column.
                Assert.True(tables[Prefix + reference.Groups[1].Value].GetColumn(reference.Groups[2].Value) != null, reference.Value);
            }
        }
    }
}
