// Stand-in for Microsoft SQL Server: runs the statements of a batch (or of sp_executesql) and writes
// their results as COLMETADATA, ROW and DONE tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class BatchRunner
    {
        private static readonly Regex PlainName = new Regex(@"^[\p{L}_#@$][\p{L}\p{N}_#@$ ]*$");
        private readonly SqlEngine engine;
        private readonly TdsWriter w;
        private Dictionary<string, object> variables;
        private byte doneToken;
        private Exception caught;

        public BatchRunner(SqlEngine engine, TdsWriter writer)
        {
            this.engine = engine;
            w = writer;
        }

        /// <summary>Runs the batch; variables holds the parameters and takes the output values.</summary>
        public void Run(string sql, Dictionary<string, object> parameters, byte done)
        {
            variables = parameters ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            doneToken = done;
            bool inProc = done == TdsSession.TokenDoneInProc;
            var statements = TSql.Split(sql);
            if (statements.Count == 0 && !inProc)
                w.Done(done, 0, 0);
            int start = w.Length;
            try
            {
                for (int i = 0; i < statements.Count;)
                    i = RunUnit(statements, i, false, inProc);
                // A batch whose statements all were skipped (IF ... without ELSE) is done too.
                if (w.Length == start && statements.Count > 0 && !inProc)
                    w.Done(done, 0, 0);
            }
            catch (Exception e)
            {
                var error = Translate(e);
                w.Error(error.Number, error.Severity, error.Message);
                w.Done(done, (ushort)(TdsSession.DoneError | (inProc ? TdsSession.DoneMore : 0)), 0);
            }
        }

        private static bool Is(List<Token> s, string first, string second = null) => s[0].Upper == first && (s.Count > 1 ? s[1].Upper : null) == second;

        /// <summary>
        /// Runs (or, skipped, passes over) the statement at i with what belongs to it: IF's statement and
        /// its ELSE, the statements of BEGIN ... END, BEGIN TRY ... END TRY and its BEGIN CATCH ... END CATCH.
        /// Returns the index after it.
        /// </summary>
        private int RunUnit(List<List<Token>> statements, int i, bool skip, bool inProc)
        {
            var s = statements[i];
            if (s[0].Upper == "IF" && i + 1 < statements.Count)
            {
                bool condition = !skip && Condition(s);
                int next = RunUnit(statements, i + 1, skip || !condition, inProc);
                if (next < statements.Count && Is(statements[next], "ELSE"))
                    next = RunUnit(statements, next + 1, skip || condition, inProc);
                return next;
            }
            if (Is(s, "BEGIN") || Is(s, "BEGIN", "TRY") || Is(s, "BEGIN", "CATCH"))
            {
                string end = s.Count > 1 ? s[1].Upper : null;
                Exception failed = null;
                for (i++; i < statements.Count && !Is(statements[i], "END", end);)
                {
                    try
                    {
                        i = RunUnit(statements, i, skip || failed != null, inProc);
                    }
                    catch (Exception e) when (end == "TRY")
                    {
                        failed = e;
                        i++;
                    }
                }
                i++;
                // BEGIN CATCH ... END CATCH runs when its TRY failed; its THROW raises that error again.
                if (end == "TRY" && i < statements.Count && Is(statements[i], "BEGIN", "CATCH"))
                {
                    caught = failed;
                    return RunUnit(statements, i, skip || failed == null, inProc);
                }
                return i;
            }
            if (!skip && s[0].Upper == "THROW" && caught != null)
                throw caught;
            if (!skip)
                Run(s, inProc || i < statements.Count - 1 ? TdsSession.DoneMore : (ushort)0);
            return i + 1;
        }

        private static TdsException Translate(Exception e)
        {
            if (e is TdsException tds)
                return tds;
            string message = e.Message;
            var missing = Regex.Match(message, "no such table: (?:\\w+\\.)?(\\S+)");
            if (missing.Success)
                return new TdsException(208, string.Format("Invalid object name '{0}'.", missing.Groups[1].Value));
            if (message.Contains("UNIQUE constraint") || message.Contains("PRIMARY KEY"))
                return new TdsException(2627, "Violation of PRIMARY KEY or UNIQUE constraint: " + message, 14);
            if (message.Contains("NOT NULL constraint"))
                return new TdsException(515, "Cannot insert the value NULL: " + message);
            if (e is SqliteException && (message.Contains("locked") || message.Contains("busy")))
                return new TdsException(1205, "The transaction could not get its lock: " + message, 13);
            return new TdsException(e is SqliteException ? 102 : 50000, message);
        }

        private void Run(List<Token> s, ushort more)
        {
            string first = s[0].Upper;
            string second = s.Count > 1 ? s[1].Upper : null;
            // Optional TRAN/TRANSACTION/WORK word, then an optional name.
            string TranName() => s.Skip(second == "TRAN" || second == "TRANSACTION" || second == "WORK" ? 2 : 1)
                .Select(t => t.Kind == TokenKind.Variable ? Convert.ToString(Value(t)) : t.Name).FirstOrDefault();
            switch (first)
            {
                case "BEGIN" when second == "TRAN" || second == "TRANSACTION":
                    TdsSession.BeginTransaction(engine, TranName(), w);
                    break;
                case "COMMIT":
                    TdsSession.CommitTransaction(engine, w);
                    break;
                case "ROLLBACK":
                    TdsSession.RollbackTransaction(engine, TranName(), w);
                    break;
                case "SAVE":
                    engine.Save(TranName());
                    break;
                case "USE":
                    string old = engine.Database;
                    w.EnvChange(1, engine.Use(s[1].Name), old);
                    break;
                case "CREATE" when second == "DATABASE":
                    engine.CreateDatabase(s[2].Name);
                    break;
                case "ALTER" when second == "DATABASE":
                    break;
                case "DROP" when second == "DATABASE":
                    engine.DropDatabase(s[2].Name);
                    break;
                case "BACKUP" when second == "DATABASE":
                    engine.BackupDatabase(s[2].Name, Disk(s));
                    break;
                case "RESTORE" when second == "DATABASE":
                    engine.RestoreDatabase(s[2].Name, Disk(s));
                    break;
                case "RESTORE" when second == "FILELISTONLY":
                    // The backup's files as SQL Server lists them (data and log; the stand-in's backup is one file).
                    string logical = "N'" + System.IO.Path.GetFileNameWithoutExtension(Disk(s)).Replace("'", "''");
                    Query(TSql.Split("SELECT " + logical + "' AS LogicalName, N'' AS PhysicalName, 'D' AS Type, 'PRIMARY' AS FileGroupName, 1 AS FileId"
                        + " UNION ALL SELECT " + logical + "_log', N'', 'L', NULL, 2")[0], more);
                    return;
                case "DECLARE":
                    Declare(s);
                    break;
                case "SET" when s.Count > 2 && s[1].Kind == TokenKind.Variable:
                    variables[s[1].Text] = Evaluate(s.Skip(3).ToList());
                    break;
                case "SET":
                    if (second == "NOCOUNT")
                        engine.NoCount = s.Count > 2 && s[2].Upper == "ON";
                    break;
                case "EXEC":
                case "EXECUTE":
                    ExecuteProcedure(s);
                    break;
                case "SELECT" when s.Count > 2 && s[1].Kind == TokenKind.Variable && s[2].Is("="):
                    Assign(s);
                    break;
                default:
                    Query(s, more);
                    return;
            }
            w.Done(doneToken, more, 0);
        }

        /// <summary>The file of a BACKUP or RESTORE: TO/FROM DISK = 'path'.</summary>
        private static string Disk(List<Token> s) => s[s.FindIndex(t => t.Upper == "DISK") + 2].Name;

        /// <summary>IF [NOT] EXISTS (query), or IF condition: whether it holds.</summary>
        private bool Condition(List<Token> s)
        {
            int k = s.Count > 1 && s[1].Upper == "NOT" ? 2 : 1;
            if (s.Count > k + 1 && s[k].Upper == "EXISTS" && s[k + 1].Is("("))
                return Convert.ToInt64(Evaluate(s.GetRange(k, TSql.Matching(s, k + 1) - k + 1))) != 0 == (k == 1);
            var condition = new List<Token> { new Token { Kind = TokenKind.Word, Text = "CASE WHEN", Lead = " " } };
            condition.AddRange(s.Skip(1));
            condition.Add(new Token { Kind = TokenKind.Word, Text = "THEN 1 ELSE 0 END", Lead = " " });
            return Convert.ToInt64(Evaluate(condition)) != 0;
        }

        private object Value(Token variable)
        {
            if (!variables.TryGetValue(variable.Text, out var value))
                throw new TdsException(137, string.Format("Must declare the scalar variable \"{0}\".", variable.Text));
            return value;
        }

        /// <summary>DECLARE @a type [= value], @b type ...</summary>
        private void Declare(List<Token> s)
        {
            foreach (var part in SplitAtCommas(s.Skip(1).ToList()))
            {
                int assign = part.FindIndex(t => t.Is("="));
                variables[part[0].Text] = assign < 0 ? DBNull.Value : Evaluate(part.Skip(assign + 1).ToList());
            }
        }

        private static List<List<Token>> SplitAtCommas(List<Token> tokens)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            foreach (var t in tokens)
            {
                depth += t.Is("(") ? 1 : t.Is(")") ? -1 : 0;
                if (depth == 0 && t.Is(","))
                    parts.Add(new List<Token>());
                else
                    parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        private object Evaluate(List<Token> expression)
        {
            var select = new List<Token> { new Token { Kind = TokenKind.Word, Text = "SELECT", Lead = "" } };
            select.AddRange(expression);
            var result = Execute(select);
            return result.Rows.Count > 0 ? result.Rows[0][0] : DBNull.Value;
        }

        /// <summary>SELECT @a = expr, @b = expr FROM ...: the variables take the values of the last row.</summary>
        private void Assign(List<Token> s)
        {
            var targets = new List<string>();
            var select = new List<Token>();
            for (int i = 0, depth = 0; i < s.Count; i++)
            {
                depth += s[i].Is("(") ? 1 : s[i].Is(")") ? -1 : 0;
                if (depth == 0 && (i == 1 || (i > 1 && s[i - 1].Is(","))) && s[i].Kind == TokenKind.Variable && i + 1 < s.Count && s[i + 1].Is("="))
                {
                    targets.Add(s[i].Text);
                    i++;
                    if (i + 1 < s.Count && s[i + 1].Lead == "")
                        s[i + 1].Lead = " ";
                    continue;
                }
                select.Add(s[i]);
            }
            var result = Execute(select);
            if (result.Rows.Count > 0)
                for (int i = 0; i < targets.Count; i++)
                    variables[targets[i]] = result.Rows[result.Rows.Count - 1][i];
        }

        /// <summary>
        /// EXEC ('batch'), or EXEC of the extended procedure that reads the server's registry: its backup
        /// directory and data root, no other value.
        /// </summary>
        private void ExecuteProcedure(List<Token> s)
        {
            if (s.Count > 3 && s[1].Is("(") && s[2].Kind == TokenKind.Text)
            {
                new BatchRunner(engine, w).Run(TSql.Unquote(s[2].Text), null, TdsSession.TokenDoneInProc);
                return;
            }
            var name = s.Skip(1).TakeWhile(t => t.IsName || t.Is(".")).LastOrDefault();
            if (name == null || !name.Name.Equals("xp_instance_regread", StringComparison.OrdinalIgnoreCase))
                throw new TdsException(2812, string.Format("Could not find stored procedure '{0}'.", name?.Name));
            var args = SplitAtCommas(s.SkipWhile(t => t != name).Skip(1).ToList());
            string key = args.Count > 2 && args[2].Count == 1 ? args[2][0].Name : null;
            object value = "BackupDirectory".Equals(key, StringComparison.OrdinalIgnoreCase) ? engine.BackupFolder
                : "SQLDataRoot".Equals(key, StringComparison.OrdinalIgnoreCase) ? engine.DataFolder : (object)DBNull.Value;
            if (args.Count > 3 && args[3].Count > 0 && args[3][0].Kind == TokenKind.Variable)
                variables[args[3][0].Text.ToLowerInvariant()] = value;
        }

        private StatementResult Execute(List<Token> s)
        {
            var used = new HashSet<string>();
            string sql = TSql.ToSqlite(s, used, out bool readsDatabases);
            variables[TSql.CurrentDatabase] = engine.Database;
            var parameters = used.ToDictionary(v => v, v => Value(new Token { Kind = TokenKind.Variable, Text = v }));
            if (readsDatabases)
                engine.RefreshDatabaseList();
            return engine.Run(sql, parameters);
        }

        /// <summary>The DECIMAL type of the largest scale among an expression's operands (null when none is one).</summary>
        private string DecimalOperand(List<string[]> operands, Dictionary<string, string> tables)
        {
            string found = null;
            foreach (var o in operands)
            {
                string type = o.Length == 1 ? o[0] : o[0] != null ? engine.DeclaredType(tables.TryGetValue(o[0], out string t) ? t : o[0], o[1])
                    : tables.Values.Distinct().Select(table => engine.DeclaredType(table, o[1])).FirstOrDefault(d => d != null);
                if (type != null && type.ToUpperInvariant().StartsWith("DECIMAL") && (found == null || Scale(type) > Scale(found)))
                    found = type;
            }
            return found;
        }

        private static int Scale(string type) => type.Contains(",") ? int.Parse(type.Split(',')[1].TrimEnd(')', ' ')) : 0;

        private void Query(List<Token> s, ushort more)
        {
            var dates = TSql.CastColumns(s, "DATETIME");
            var result = Execute(s);
            ushort count = engine.NoCount ? (ushort)0 : TdsSession.DoneCount;
            if (result.Names == null)
            {
                bool changes = new[] { "INSERT", "UPDATE", "DELETE" }.Contains(s[0].Upper);
                w.Done(doneToken, (ushort)(more | (changes ? count : 0)), changes ? result.Affected : 0);
                return;
            }
            int columns = result.Names.Count;
            var types = new TdsType[columns];
            var bits = TSql.CastColumns(s, "BIT");
            var decimals = TSql.CastColumns(s, "DECIMAL");
            var texts = TSql.CastColumns(s, "NVARCHAR");
            var operands = TSql.ItemOperands(s);
            var tables = TSql.FromTables(s);
            w.Byte(0x81); // COLMETADATA
            w.UInt16((ushort)columns);
            for (int i = 0; i < columns; i++)
            {
                string declared = result.Declared[i];
                // An expression over a DECIMAL column (a sum of one too) is decimal, whole values or not.
                if (string.IsNullOrEmpty(declared) && (operands.TryGetValue(result.Names[i], out var operand) || operands.TryGetValue("#" + i, out operand)) && result.Rows.All(r => r[i] == null || r[i] is DBNull || r[i] is long || r[i] is double))
                    declared = DecimalOperand(operand, tables);
                types[i] = bits.Contains(result.Names[i]) || bits.Contains("#" + i) ? new TdsType(TdsType.BitN, 1)
                    : decimals.Contains(result.Names[i]) || decimals.Contains("#" + i) ? new TdsType(TdsType.DecimalN, 17, 38, 4)
                    : declared != result.Declared[i] && declared != null && declared.ToUpperInvariant().StartsWith("DECIMAL") ? TdsType.ForColumn(declared, typeof(decimal), result.Rows.Select(r => r[i] == null || r[i] is DBNull ? r[i] : (object)Convert.ToDecimal(r[i])))
                    : TdsType.ForColumn(result.Declared[i], result.Types[i], result.Rows.Select(r => r[i]));
                // A CAST(NULL AS nvarchar) is text, a CAST(NULL AS datetime) a date, as SQL Server types them (SQLite gives NULL no type).
                if ((texts.Contains(result.Names[i]) || texts.Contains("#" + i)) && result.Rows.All(r => r[i] == null || r[i] is DBNull))
                    types[i] = new TdsType(TdsType.NVarChar, 8000);
                else if ((dates.Contains(result.Names[i]) || dates.Contains("#" + i)) && result.Rows.All(r => r[i] == null || r[i] is DBNull))
                    types[i] = new TdsType(TdsType.DateTimeN, 8);
                w.Int32(0);
                w.UInt16(0x0001); // nullable
                types[i].WriteInfo(w);
                // SQL Server gives an expression without alias no name.
                w.BVarChar(string.IsNullOrEmpty(result.Declared[i]) && !PlainName.IsMatch(result.Names[i]) ? "" : result.Names[i]);
            }
            foreach (var row in result.Rows)
            {
                w.Byte(0xD1); // ROW
                for (int i = 0; i < columns; i++)
                    types[i].WriteValue(w, row[i]);
            }
            w.Done(doneToken, (ushort)(more | count), result.Rows.Count);
        }
    }
}
