// Stand-in for SQL Server's storage and T-SQL, handed on to SQLite: one in-memory SQLite database for each catalog
// (Initial Catalog), kept while the stand-in runs, and one SQLite connection for each client connection, so a
// transaction belongs to its connection. Each statement goes to SQLite as it comes; only the T-SQL forms that the
// logging service (SolreLor) sends and SQLite lacks are rewritten: IDENTITY columns, GETUTCDATE(), @@IDENTITY,
// SERVERPROPERTY, sysobjects with OBJECT_ID and OBJECTPROPERTY, CREATE PROCEDURE (kept in the catalog's
// sysprocedures table) and the call of a kept procedure (its body run with the call's parameters), and an
// UPDATE ... FROM that names its target again under an alias.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The columns and rows of one result.
    /// </summary>
    internal class ResultSet
    {
        internal string[] Names;
        internal string[] DeclaredTypes;
        internal List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// A failure that SQL Server reports under its own error number.
    /// </summary>
    internal class SqlError : Exception
    {
        internal readonly int Number;

        internal SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }
    }

    internal class Session : IDisposable
    {
        // Tables are numbered by their root page, procedures by their negated row id.
        private const string CatalogObjects =
            "CREATE TABLE sysprocedures (name TEXT COLLATE NOCASE PRIMARY KEY, parameters TEXT, body TEXT);\n" +
            "CREATE VIEW sysobjects AS SELECT rootpage AS id, name, 'U' AS xtype FROM sqlite_master WHERE type = 'table'\n" +
            "   UNION ALL SELECT -rowid, name, 'P' FROM sysprocedures";

        private static readonly Regex CreateProcedure = new Regex(
            @"^\s*(?:--[^\n]*\n\s*)*CREATE\s+PROC(?:EDURE)?\s+([\w.]+)(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex UpdateFrom = new Regex(
            @"\bUPDATE\s+(\w+)\s+SET\b(.*?)\bFROM\b(.*?)(?=\bWHERE\b|$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // One open connection keeps each catalog's in-memory database.
        private static readonly Dictionary<string, SqliteConnection> s_Catalogs = new Dictionary<string, SqliteConnection>();

        private readonly SqliteConnection myConnection;
        private SqliteTransaction myTransaction;

        internal Session(string catalog)
        {
            lock (s_Catalogs)
            {
                if (!s_Catalogs.ContainsKey(catalog))
                {
                    SqliteConnection keeper = Open(catalog);
                    using (SqliteCommand command = keeper.CreateCommand())
                    {
                        command.CommandText = CatalogObjects;
                        command.ExecuteNonQuery();
                    }
                    s_Catalogs.Add(catalog, keeper);
                }
            }
            myConnection = Open(catalog);
            myConnection.CreateFunction("SERVERPROPERTY", (string property) => ServerProperty(property));
            myConnection.CreateFunction("OBJECT_ID", (string name) => Scalar("SELECT id FROM sysobjects WHERE name = @value COLLATE NOCASE", name));
            myConnection.CreateFunction("OBJECTPROPERTY", (long id, string property) => ObjectProperty(id, property));
        }

        private static SqliteConnection Open(string catalog)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = catalog;
            builder.Mode = SqliteOpenMode.Memory;
            builder.Cache = SqliteCacheMode.Shared;
            SqliteConnection connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        private static object ServerProperty(string property)
        {
            switch (property.ToLowerInvariant())
            {
                case "productversion": return "9.00.5000.00";
                case "productlevel": return "SP4";
                case "edition": return "SQLite stand-in";
            }
            return null;
        }

        private object ObjectProperty(long id, string property)
        {
            object type = Scalar("SELECT xtype FROM sysobjects WHERE id = @value", id);
            if (type == null)
                return null;
            switch (property.ToLowerInvariant())
            {
                case "istable": return (string)type == "U" ? 1 : 0;
                case "isprocedure": return (string)type == "P" ? 1 : 0;
            }
            return null;
        }

        private object Scalar(string commandText, object value)
        {
            using (SqliteCommand command = Command(commandText))
            {
                command.Parameters.AddWithValue("@value", value);
                return command.ExecuteScalar();
            }
        }

        // A command on this session's connection, in its transaction (if one is open).
        private SqliteCommand Command(string commandText)
        {
            SqliteCommand command = myConnection.CreateCommand();
            command.Transaction = myTransaction;
            command.CommandText = commandText;
            return command;
        }

        internal void Begin()
        {
            myTransaction = myConnection.BeginTransaction();
        }

        internal void Commit()
        {
            if (myTransaction != null)
                myTransaction.Commit();
            myTransaction = null;
        }

        internal void Rollback()
        {
            if (myTransaction != null)
                myTransaction.Rollback();
            myTransaction = null;
        }

        /// <summary>
        /// Runs the statements with the given parameters (named with their "@") and returns their results; the rows
        /// that they changed, or -1 when none changes rows. CREATE PROCEDURE keeps the procedure.
        /// </summary>
        internal List<ResultSet> Execute(string sql, List<KeyValuePair<string, object>> parameters, out int recordsAffected)
        {
            List<ResultSet> results = new List<ResultSet>();
            Match procedure = CreateProcedure.Match(sql);
            if (procedure.Success)
            {
                using (SqliteCommand command = Command("INSERT INTO sysprocedures (name, parameters, body) VALUES (@name, @parameters, @body)"))
                {
                    command.Parameters.AddWithValue("@name", procedure.Groups[1].Value);
                    command.Parameters.AddWithValue("@parameters", procedure.Groups[2].Value);
                    command.Parameters.AddWithValue("@body", procedure.Groups[3].Value);
                    command.ExecuteNonQuery();
                }
                recordsAffected = -1;
                return results;
            }

            using (SqliteCommand command = Command(Translate(sql)))
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        ResultSet result = new ResultSet();
                        result.Names = new string[reader.FieldCount];
                        result.DeclaredTypes = new string[reader.FieldCount];
                        for (int ix = 0; ix < reader.FieldCount; ix++)
                        {
                            result.Names[ix] = reader.GetName(ix);
                            result.DeclaredTypes[ix] = reader.GetDataTypeName(ix);
                        }
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            result.Rows.Add(row);
                        }
                        results.Add(result);
                    }
                    while (reader.NextResult());
                    recordsAffected = reader.RecordsAffected;
                }
            }
            return results;
        }

        /// <summary>
        /// Runs a kept procedure's body; each parameter of its list takes the call's value of that name, or NULL.
        /// </summary>
        internal List<ResultSet> Call(string name, List<KeyValuePair<string, object>> arguments, out int recordsAffected)
        {
            string parameterList = null, body = null;
            using (SqliteCommand command = Command("SELECT parameters, body FROM sysprocedures WHERE name = @name"))
            {
                command.Parameters.AddWithValue("@name", name);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        parameterList = reader.GetString(0);
                        body = reader.GetString(1);
                    }
                }
            }
            if (body == null)
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            foreach (Match parameter in Regex.Matches(parameterList, @"@\w+"))
            {
                object value = DBNull.Value;
                foreach (KeyValuePair<string, object> argument in arguments)
                {
                    if (string.Equals(argument.Key, parameter.Value, StringComparison.OrdinalIgnoreCase))
                        value = argument.Value;
                }
                parameters.Add(new KeyValuePair<string, object>(parameter.Value, value));
            }
            return Execute(body, parameters, out recordsAffected);
        }

        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bIDENTITY\b", "PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bGETUTCDATE\s*\(\s*\)", "CURRENT_TIMESTAMP", RegexOptions.IgnoreCase);
            return UpdateFrom.Replace(sql, UpdateAlias);
        }

        // UPDATE T SET ... FROM A L, T O WHERE ...: T-SQL updates the rows of T that stand as O; SQLite would join
        // a second T, so T takes the alias O and leaves the FROM list.
        private static string UpdateAlias(Match update)
        {
            string target = update.Groups[1].Value;
            List<string> sources = new List<string>(update.Groups[3].Value.Split(','));
            Regex targetAlias = new Regex(@"^\s*" + Regex.Escape(target) + @"\s+(?:AS\s+)?(\w+)\s*$", RegexOptions.IgnoreCase);
            for (int ix = 0; ix < sources.Count; ix++)
            {
                Match alias = targetAlias.Match(sources[ix]);
                if (alias.Success)
                {
                    sources.RemoveAt(ix);
                    return "UPDATE " + target + " AS " + alias.Groups[1].Value + " SET" + update.Groups[2].Value +
                        (sources.Count > 0 ? "FROM" + string.Join(",", sources) + " " : "");
                }
            }
            return update.Value;
        }

        public void Dispose()
        {
            Rollback();
            myConnection.Dispose();
        }
    }
}
