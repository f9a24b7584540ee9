// Stand-in for Microsoft SQL Server: its databases, one SQLite file each in the data folder (a backup is a copy of one), and the
// T-SQL functions the application server's SQL calls (NewID, GETDATE, DATEADD, DATEDIFF, SERVERPROPERTY), and the
// catalog and functions SMO reads (sys.databases, sys.master_files with the files' sizes, sys.configurations, COLLATIONPROPERTY ...).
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
            foreach (var type in new[] { typeof(NewIdFunction), typeof(GetDateFunction), typeof(DateAddFunction), typeof(DateDiffFunction), typeof(ServerPropertyFunction), typeof(ConnectionPropertyFunction), typeof(LenFunction), typeof(CharIndexFunction), typeof(ReverseFunction), typeof(FullTextFunction), typeof(QuoteNameFunction), typeof(HasDbAccessFunction), typeof(DatabasePropertyFunction), typeof(DbNameFunction), typeof(SUserSNameFunction), typeof(PolicyAutomationFunction), typeof(SidBinaryFunction), typeof(SUserSidFunction) })
                SqliteFunction.RegisterFunction(type);
            SqliteFunction.RegisterFunction(typeof(CollationPropertyFunction));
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
        public string DataFolder => Path.GetFullPath(server.DataFolder);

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

        /// <summary>DROP DATABASE: deletes the database's file.</summary>
        public void DropDatabase(string name)
        {
            string found = Find(name);
            if (found == null || found == Master)
                throw new TdsException(3701, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
            SqliteConnection.ClearAllPools();
            File.Delete(Path.Combine(server.DataFolder, found + Extension));
        }

        /// <summary>BACKUP DATABASE ... TO DISK: a copy of the database's file (a SQLite file itself), replacing a file there.</summary>
        public void BackupDatabase(string name, string path)
        {
            string found = Find(name) ?? throw new TdsException(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
            File.Delete(path);
            using (var source = new SqliteConnection("Data Source=" + Path.Combine(server.DataFolder, found + Extension) + ";Version=3;Journal Mode=Default"))
            {
                source.Open();
                Run(source, "VACUUM INTO @path", path);
            }
        }

        /// <summary>
        /// RESTORE DATABASE ... FROM DISK: the database (made when missing) takes the tables, indexes and rows of the
        /// backup in one transaction of its file, so that other sessions find it as it was or as restored.
        /// </summary>
        public void RestoreDatabase(string name, string path)
        {
            if (!File.Exists(path))
                throw new TdsException(3201, string.Format("Cannot open backup device '{0}'. Operating system error 2(The system cannot find the file specified.).", path), 16);
            if (Find(name) == null)
                CreateDatabase(name);
            using (var target = new SqliteConnection("Data Source=" + Path.Combine(server.DataFolder, Find(name) + Extension) + ";Version=3;Journal Mode=Default"))
            {
                target.Open();
                Run(target, "PRAGMA busy_timeout = 30000");
                Run(target, "ATTACH DATABASE @path AS backup", path);
                Run(target, "BEGIN IMMEDIATE");
                foreach (var drop in Run(target, "SELECT 'DROP ' || type || ' main.\"' || name || '\"' FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%'"))
                    Run(target, drop);
                foreach (var create in Run(target, "SELECT sql FROM backup.sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite_%' ORDER BY type <> 'table'"))
                    Run(target, create);
                foreach (var table in Run(target, "SELECT '\"' || name || '\"' FROM backup.sqlite_master WHERE type = 'table' AND (name NOT LIKE 'sqlite_%' OR name = 'sqlite_sequence')"))
                {
                    Run(target, "DELETE FROM main." + table);
                    Run(target, "INSERT INTO main." + table + " SELECT * FROM backup." + table);
                }
                Run(target, "COMMIT");
                Run(target, "DETACH DATABASE backup");
            }
        }

        /// <summary>Runs a statement on another database's connection; the first column of its rows.</summary>
        private static List<string> Run(SqliteConnection connection, string sql, string path = null)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.Parameters.Add(new SqliteParameter("@path", path));
                var values = new List<string>();
                using (var reader = command.ExecuteReader())
                    while (reader.FieldCount > 0 && reader.Read())
                        values.Add(Convert.ToString(reader.GetValue(0), CultureInfo.InvariantCulture));
                return values;
            }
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

        private static readonly string[] Flags = { "is_ansi_null_default_on", "is_ansi_nulls_on", "is_ansi_padding_on", "is_ansi_warnings_on", "is_arithabort_on", "is_auto_close_on", "is_auto_create_stats_on", "is_auto_shrink_on", "is_auto_update_stats_async_on", "is_auto_update_stats_on", "is_broker_enabled", "is_concat_null_yields_null_on", "is_cursor_close_on_commit_on", "is_date_correlation_on", "is_db_chaining_on", "is_distributor", "is_encrypted", "is_fulltext_enabled", "is_honor_broker_priority_on", "is_in_standby", "is_local_cursor_default", "is_merge_published", "is_nested_triggers_on", "is_numeric_roundabort_on", "is_parameterization_forced", "is_published", "is_quoted_identifier_on", "is_read_committed_snapshot_on", "is_read_only", "is_recursive_triggers_on", "is_subscribed", "is_transform_noise_words_on", "is_trustworthy_on" };

        /// <summary>
        /// Refreshes the temporary catalog from the data folder: sysdatabases (with the columns of sys.databases),
        /// master_files (each database's file), objects (the tables of every database as [db].[dbo].[table]) and
        /// the server's fixed catalog SMO reads.
        /// </summary>
        public void RefreshDatabaseList()
        {
            Execute("CREATE TEMP TABLE IF NOT EXISTS sysdatabases (name nvarchar(128), dbid int, database_id int, collation_name nvarchar(128) DEFAULT 'SQL_Latin1_General_CP1_CI_AS', state int DEFAULT 0, state_desc nvarchar(60) DEFAULT 'ONLINE', "
                + string.Join(", ", Flags.Select(f => f + " bit DEFAULT 0")) + ", user_access int DEFAULT 0, create_date datetime DEFAULT (datetime('now')), source_database_id int, owner_sid varbinary(85), log_reuse_wait int DEFAULT 0, "
                + "recovery_model int DEFAULT 3, page_verify_option int DEFAULT 2, snapshot_isolation_state int DEFAULT 0, service_broker_guid uniqueidentifier, containment int DEFAULT 0, target_recovery_time_in_seconds int DEFAULT 60, "
                + "two_digit_year_cutoff int, default_language_lcid int, default_language_name nvarchar(128), default_fulltext_language_lcid int, default_fulltext_language_name nvarchar(128))");
            Execute("CREATE TEMP TABLE IF NOT EXISTS database_recovery_status (database_id int, database_guid uniqueidentifier, recovery_fork_guid uniqueidentifier, last_log_backup_lsn decimal(25, 0))");
            Execute("CREATE TEMP TABLE IF NOT EXISTS change_tracking_databases (database_id int, is_auto_cleanup_on bit, retention_period int, retention_period_units int)");
            Execute("CREATE TEMP TABLE IF NOT EXISTS configurations (configuration_id int PRIMARY KEY, value_in_use int)");
            Execute("INSERT OR IGNORE INTO temp.configurations VALUES (115, 1), (124, 0), (1126, 1033), (1127, 2049), (1555, 0)");
            Execute("CREATE TEMP TABLE IF NOT EXISTS syslanguages (langid int PRIMARY KEY, lcid int, name nvarchar(128))");
            Execute("INSERT OR IGNORE INTO temp.syslanguages VALUES (0, 1033, 'us_english')");
            Execute("CREATE TEMP TABLE IF NOT EXISTS fulltext_languages (lcid int PRIMARY KEY, name nvarchar(128))");
            Execute("INSERT OR IGNORE INTO temp.fulltext_languages VALUES (1033, 'English')");
            Execute("CREATE TEMP TABLE IF NOT EXISTS syspolicy_system_health_state (target_query_expression_with_id nvarchar(400))");
            Execute("CREATE TEMP TABLE IF NOT EXISTS dm_hadr_cluster (cluster_name nvarchar(128), quorum_type int, quorum_state int)");
            Execute("CREATE TEMP TABLE IF NOT EXISTS database_filestream_options (database_id int, directory_name nvarchar(255), non_transacted_access int)");
            Execute("DELETE FROM temp.sysdatabases");
            Execute("CREATE TEMP TABLE IF NOT EXISTS master_files (database_id int, file_id int, data_space_id int, name nvarchar(128), physical_name nvarchar(260), type int, size int)");
            Execute("DELETE FROM temp.master_files");
            int n = 1;
            foreach (var name in Databases())
            {
                // size: the file's pages of 8 KB, as SQL Server counts them.
                string path = Path.Combine(Path.GetFullPath(server.DataFolder), name + Extension);
                long length = File.Exists(path) ? new FileInfo(path).Length : 0;
                Run("INSERT INTO temp.master_files VALUES (@id, 1, 1, @name, @path, 0, @size)", new Dictionary<string, object> { { "@name", name }, { "@id", n++ }, { "@path", path }, { "@size", (length + 8191) / 8192 } });
            }
            Execute("CREATE TEMP TABLE IF NOT EXISTS objects (object_name nvarchar(400) COLLATE NOCASE)");
            Execute("DELETE FROM temp.objects");
            foreach (var name in Databases())
            {
                string path = Path.Combine(server.DataFolder, name + Extension);
                if (!File.Exists(path))
                    continue;
                using (var other = new SqliteConnection("Data Source=" + path + ";Version=3;Read Only=True;Journal Mode=Default"))
                using (var command = other.CreateCommand())
                {
                    other.Open();
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            Run("INSERT INTO temp.objects VALUES (@name)", new Dictionary<string, object> { { "@name", "[" + name + "].[dbo].[" + reader.GetString(0) + "]" } });
                }
            }
            int id = 1;
            foreach (var name in Databases())
                Run("INSERT INTO temp.sysdatabases (name, dbid, database_id) VALUES (@name, @id, @id)", new Dictionary<string, object> { { "@name", name }, { "@id", id++ } });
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
                case "computernamephysicalnetbios":
                    return Environment.MachineName;
                case "version":
                    return "SQL Server stand-in on SQLite " + SqliteConnection.SQLiteVersion;
                case "productversion":
                    return "15.0.2000.5";
                case "edition":
                    return "Standard Edition (64-bit)";
                case "editionid":
                    return -1534726760L;
                case "engineedition":
                    return 2;
                case "collation":
                    return "SQL_Latin1_General_CP1_CI_AS";
                default:
                    return DBNull.Value;
            }
        }
    }

    /// <summary>
    /// COLLATIONPROPERTY of the stand-in's one collation (SQL_Latin1_General_CP1_CI_AS: text compares
    /// without case): its locale, code page and comparison style (case, kana type and width ignored).
    /// </summary>
    [SqliteFunction(Name = "COLLATIONPROPERTY", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class CollationPropertyFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            switch (args[1].ToString().ToLowerInvariant())
            {
                case "lcid":
                    return 1033;
                case "codepage":
                    return 1252;
                case "comparisonstyle":
                    return 196609;
                default:
                    return DBNull.Value;
            }
        }
    }

    /// <summary>CONNECTIONPROPERTY: the stand-in is reached over TCP.</summary>
    [SqliteFunction(Name = "CONNECTIONPROPERTY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class ConnectionPropertyFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[0].ToString().Equals("net_transport", StringComparison.OrdinalIgnoreCase) ? "TCP" : (object)DBNull.Value;
    }

    /// <summary>LEN, CHARINDEX, REVERSE, QUOTENAME: T-SQL's text functions SMO's queries use.</summary>
    [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class LenFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[0] is DBNull ? (object)DBNull.Value : args[0].ToString().TrimEnd(' ').Length;
    }
    [SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class CharIndexFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[1] is DBNull ? (object)DBNull.Value : args[1].ToString().IndexOf(args[0].ToString(), StringComparison.OrdinalIgnoreCase) + 1;
    }
    [SqliteFunction(Name = "REVERSE", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class ReverseFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[0] is DBNull ? (object)DBNull.Value : new string(args[0].ToString().Reverse().ToArray());
    }
    /// <summary>The stand-in has no full-text search.</summary>
    [SqliteFunction(Name = "FULLTEXTSERVICEPROPERTY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class FullTextFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => 0;
    }
    [SqliteFunction(Name = "QUOTENAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class QuoteNameFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[0] is DBNull ? (object)DBNull.Value : "[" + args[0].ToString().Replace("]", "]]") + "]";
    }

    /// <summary>The login reaches every database.</summary>
    [SqliteFunction(Name = "HAS_DBACCESS", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class HasDbAccessFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => 1;
    }

    /// <summary>DATABASEPROPERTYEX: every database is read-write and never checked (DBCC CHECKDB).</summary>
    [SqliteFunction(Name = "DATABASEPROPERTYEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class DatabasePropertyFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => args[1].ToString().Equals("Updateability", StringComparison.OrdinalIgnoreCase) ? "READ_WRITE"
            : args[1].ToString().Equals("LastGoodCheckDbTime", StringComparison.OrdinalIgnoreCase) ? "1900-01-01 00:00:00" : (object)DBNull.Value;
    }
    /// <summary>DB_NAME of a snapshot's source database: the stand-in has no snapshots.</summary>
    [SqliteFunction(Name = "DB_NAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class DbNameFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => DBNull.Value;
    }
    /// <summary>SUSER_SNAME, SID_BINARY, SUSER_SID: the stand-in's one login, sa, owns everything; it has no Windows accounts.</summary>
    [SqliteFunction(Name = "SUSER_SNAME", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class SUserSNameFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => "sa";
    }

    /// <summary>msdb's policy-based management: off.</summary>
    [SqliteFunction(Name = "FN_SYSPOLICY_IS_AUTOMATION_ENABLED", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal class PolicyAutomationFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => 0;
    }
    [SqliteFunction(Name = "SID_BINARY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class SidBinaryFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => DBNull.Value;
    }
    [SqliteFunction(Name = "SUSER_SID", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class SUserSidFunction : SqliteFunction
    {
        public override object Invoke(object[] args) => DBNull.Value;
    }
}
