// Stand-in for Microsoft SQL Server: its databases, one SQLite file each in the data folder, and the
// T-SQL functions the application server's SQL calls (NewID, GETDATE, DATEADD, DATEDIFF, SERVERPROPERTY).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A result of one statement: columns and rows when it returns them, else the changed row count.</summary>
    internal class StatementResult
    {
        public List<string> Names, Declared;
        public List<Type> Types;
        public List<object[]> Rows;
        public int Affected;
    }

    /// <summary>The database side of one session: the SQLite file of the current database and its transaction.</summary>
    internal class SqlEngine : IDisposable
    {
        public const string Master = "master";
        private const string Extension = ".db";
        private readonly TdsServer server;
        private readonly List<string> savepoints = new List<string>();
        private SqliteConnection connection;
        private int transactionCount;
        private string transactionName;

        static SqlEngine()
        {
            foreach (var type in new[] { typeof(NewIdFunction), typeof(GetDateFunction), typeof(DateAddFunction), typeof(DateDiffFunction), typeof(ServerPropertyFunction) })
                SqliteFunction.RegisterFunction(type);
        }

        public SqlEngine(TdsServer server, string database)
        {
            this.server = server;
            Open(database);
        }

        public string Database { get; private set; }
        public long TransactionId { get; private set; }
        public bool NoCount { get; set; }
        public string BackupFolder => server.BackupFolder;

        /// <summary>Names of the databases: the files of the data folder, and master.</summary>
        public IEnumerable<string> Databases() =>
            new[] { Master }.Concat(Directory.GetFiles(server.DataFolder, "*" + Extension).Select(Path.GetFileNameWithoutExtension)
                .Where(n => !n.Equals(Master, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));

        private string Find(string name) => Databases().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

        private void Open(string name)
        {
            string found = Find(name);
            if (found == null)
                throw new TdsException(4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", name), 11);
            string path = Path.Combine(server.DataFolder, found + Extension);
            bool created = !File.Exists(path) || new FileInfo(path).Length == 0;
            // Journal Mode=Default: the provider leaves the file's mode as it is (it would set Delete
            // at each open, which waits while other sessions have the file open in WAL mode).
            var next = new SqliteConnection("Data Source=" + path + ";Version=3;Journal Mode=Default");
            next.Open();
            using (var command = next.CreateCommand())
            {
                // Readers go on while another session writes; the mode stays with the file.
                command.CommandText = "PRAGMA busy_timeout = 30000;" + (created ? " PRAGMA journal_mode = WAL;" : "");
                command.ExecuteNonQuery();
            }
            connection?.Dispose();
            connection = next;
            Database = found;
        }

        /// <summary>USE: switches to another database; returns the name it now uses.</summary>
        public string Use(string name)
        {
            if (TransactionId != 0 && !name.Equals(Database, StringComparison.OrdinalIgnoreCase))
                throw new TdsException(3902, "The SQL Server stand-in keeps a transaction in one database; USE is not allowed in it.");
            Open(name);
            return Database;
        }

        public void CreateDatabase(string name)
        {
            if (Find(name) != null)
                throw new TdsException(1801, string.Format("Database '{0}' already exists. Choose a different database name.", name));
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.StartsWith("."))
                throw new TdsException(102, string.Format("Incorrect syntax near '{0}'.", name));
            File.Create(Path.Combine(server.DataFolder, name + Extension)).Dispose();
        }

        /// <summary>Starts a transaction or nests one more level; true when a new transaction began.</summary>
        public bool Begin(string name)
        {
            if (transactionCount++ > 0)
                return false;
            Execute("BEGIN");
            TransactionId = server.NextTransaction();
            transactionName = name;
            return true;
        }

        /// <summary>Commits one level; returns the id of the transaction when it ended.</summary>
        public long Commit()
        {
            if (transactionCount == 0)
                throw new TdsException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--transactionCount > 0)
                return 0;
            return End("COMMIT");
        }

        /// <summary>Rolls back to a savepoint of that name (returns 0), or the whole transaction (returns its id).</summary>
        public long Rollback(string name)
        {
            if (transactionCount == 0)
                throw new TdsException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            int savepoint = string.IsNullOrEmpty(name) || name == transactionName ? -1 : savepoints.LastIndexOf(name);
            if (!string.IsNullOrEmpty(name) && name != transactionName && savepoint < 0)
                throw new TdsException(6401, string.Format("Cannot roll back {0}. No transaction or savepoint of that name was found.", name));
            if (savepoint >= 0)
            {
                Execute("ROLLBACK TO \"" + name.Replace("\"", "\"\"") + "\"");
                savepoints.RemoveRange(savepoint + 1, savepoints.Count - savepoint - 1);
                return 0;
            }
            transactionCount = 0;
            return End("ROLLBACK");
        }

        private long End(string sql)
        {
            long id = TransactionId;
            TransactionId = 0;
            savepoints.Clear();
            Execute(sql);
            return id;
        }

        public void Save(string name)
        {
            if (transactionCount == 0)
                throw new TdsException(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            Execute("SAVEPOINT \"" + name.Replace("\"", "\"\"") + "\"");
            savepoints.Add(name);
        }

        private void Execute(string sql) => Run(sql, null);

        /// <summary>Refreshes the temporary table sysdatabases(name) from the data folder.</summary>
        public void RefreshDatabaseList()
        {
            Execute("CREATE TEMP TABLE IF NOT EXISTS sysdatabases (name nvarchar(128), dbid int)");
            Execute("DELETE FROM temp.sysdatabases");
            int id = 1;
            foreach (var name in Databases())
                Run("INSERT INTO temp.sysdatabases (name, dbid) VALUES (@name, @id)", new Dictionary<string, object> { { "@name", name }, { "@id", id++ } });
        }

        /// <summary>The declared type of a table's column (as its CREATE TABLE gives it), null when there is none.</summary>
        public string DeclaredType(string table, string column)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT type FROM pragma_table_info($table) WHERE name = $column COLLATE NOCASE";
                command.Parameters.Add(new SqliteParameter("$table", table));
                command.Parameters.Add(new SqliteParameter("$column", column));
                return command.ExecuteScalar() as string;
            }
        }

        public StatementResult Run(string sql, IDictionary<string, object> parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                if (parameters != null)
                    foreach (var p in parameters)
                        command.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                using (var reader = command.ExecuteReader())
                {
                    var result = new StatementResult();
                    if (reader.FieldCount > 0)
                    {
                        result.Names = new List<string>();
                        result.Declared = new List<string>();
                        result.Types = new List<Type>();
                        result.Rows = new List<object[]>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            result.Names.Add(reader.GetName(i));
                            result.Declared.Add(reader.GetDataTypeName(i));
                            result.Types.Add(reader.GetFieldType(i));
                        }
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = Value(reader, i, result.Types[i]);
                            result.Rows.Add(row);
                        }
                    }
                    result.Affected = reader.RecordsAffected;
                    return result;
                }
            }
        }

        /// <summary>
        /// A column's value; a DATETIME column holding text that SQLite's own reading refuses (a date
        /// written as a string parameter, which SQL Server converts on writing) is read as that date.
        /// </summary>
        private static object Value(SqliteDataReader reader, int i, Type type)
        {
            try
            {
                return reader.GetValue(i);
            }
            catch (FormatException) when (type == typeof(DateTime))
            {
                return TdsType.ToDateTime(reader.GetString(i));
            }
        }

        public void Dispose() => connection?.Dispose();
    }

    [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal class NewIdFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => Guid.NewGuid().ToString();
    }

    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => TdsType.DateText(DateTime.Now);
    }

    /// <summary>DATEADD(part, number, date); the part comes as text (the translator quotes it).</summary>
    [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal class DateAddFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] is DBNull || args[2] is DBNull)
                return DBNull.Value;
            var date = TdsType.ToDateTime(args[2]);
            int n = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
            switch (DatePart.Of(args[0]))
            {
                case "year": return TdsType.DateText(date.AddYears(n));
                case "quarter": return TdsType.DateText(date.AddMonths(3 * n));
                case "month": return TdsType.DateText(date.AddMonths(n));
                case "week": return TdsType.DateText(date.AddDays(7 * n));
                default: return TdsType.DateText(date.AddTicks(n * DatePart.Ticks(args[0])));
            }
        }
    }

    /// <summary>DATEDIFF(part, start, end): the number of part boundaries crossed.</summary>
    [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal class DateDiffFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] is DBNull || args[2] is DBNull)
                return DBNull.Value;
            DateTime a = TdsType.ToDateTime(args[1]), b = TdsType.ToDateTime(args[2]);
            switch (DatePart.Of(args[0]))
            {
                case "year": return (long)(b.Year - a.Year);
                case "quarter": return (long)((b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3);
                case "month": return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
                case "week": return (long)((b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7);
                default:
                    long unit = DatePart.Ticks(args[0]);
                    return b.Ticks / unit - a.Ticks / unit;
            }
        }
    }

    internal static class DatePart
    {
        public static string Of(object part)
        {
            switch (part.ToString().ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "wk": case "ww": case "week": return "week";
                case "dy": case "y": case "dayofyear": case "dd": case "d": case "day": case "dw": case "w": case "weekday": return "day";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: throw new ArgumentException(string.Format("'{0}' is not a recognized datepart option.", part));
            }
        }

        public static long Ticks(object part)
        {
            switch (Of(part))
            {
                case "day": return TimeSpan.TicksPerDay;
                case "hour": return TimeSpan.TicksPerHour;
                case "minute": return TimeSpan.TicksPerMinute;
                case "second": return TimeSpan.TicksPerSecond;
                default: return TimeSpan.TicksPerMillisecond;
            }
        }
    }

    /// <summary>SERVERPROPERTY: the machine the stand-in runs on and its own identity.</summary>
    [SqliteFunction(Name = "SERVERPROPERTY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class ServerPropertyFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            switch (args[0].ToString().ToLowerInvariant())
            {
                case "machinename":
                case "servername":
                    return Environment.MachineName;
                case "version":
                    return "SQL Server stand-in on SQLite " + SqliteConnection.SQLiteVersion;
                default:
                    return DBNull.Value;
            }
        }
    }
}
