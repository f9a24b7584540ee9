// Stand-in for Microsoft SQL Server: splits T-SQL batches into statements and turns the T-SQL the
// application server sends into SQLite's dialect ([names], IsNull, TOP n, N'..', dbo., DATEADD parts,
// @@version, master.dbo.sysdatabases, case-insensitive text columns, IDENTITY, SCOPE_IDENTITY, OBJECT_ID,
// DBCC CHECKIDENT, INSERT/DELETE without INTO/FROM, CAST(... AS bit) and CAST(... AS decimal) columns typed so, expressions over decimal columns typed decimal, CAST(NULL AS nvarchar) typed text,
// CAST(... AS uniqueidentifier) as text; for SMO: CONVERT, @@microsoftversion, sysname, sys.* of database.sys.*,
// OBJECT_ID of a name in another database, DB_NAME(), IF/ELSE and BEGIN ... END as statements of their own; sys.tables,
// sys.database_files (the database's file with its size),
// ALTER INDEX ... REBUILD and DBCC SHRINKDATABASE as REINDEX and VACUUM).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    internal enum TokenKind { Word, Quoted, Text, Number, Variable, Symbol }

    internal class Token
    {
        public TokenKind Kind;
        public string Text;   // SQLite form
        public string Lead;   // white space (and comments) before it

        public string Upper => Kind == TokenKind.Word ? Text.ToUpperInvariant() : null;
        public string Name => Kind == TokenKind.Quoted ? Text.Substring(1, Text.Length - 2).Replace("\"\"", "\"") : Kind == TokenKind.Text ? TSql.Unquote(Text) : Text;
        public bool Is(string symbolOrWord) => Kind == TokenKind.Symbol ? Text == symbolOrWord : Upper == symbolOrWord;
        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Quoted;
    }

    internal static class TSql
    {
        // Words that begin a statement of their own; a SELECT, INSERT, UPDATE or DELETE begins a new
        // statement after a statement that began with one of these.
        private static readonly HashSet<string> StatementWords = new HashSet<string> { "DECLARE", "EXEC", "EXECUTE", "USE", "BEGIN", "COMMIT", "ROLLBACK", "SAVE", "SET", "CREATE", "IF", "ALTER", "DROP", "ELSE", "END", "THROW" };
        private static readonly HashSet<string> DataWords = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "WITH" };
        private static readonly HashSet<string> TextTypes = new HashSet<string> { "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT", "NTEXT", "UNIQUEIDENTIFIER" };

        /// <summary>Index of the parenthesis that closes the one at open (the last token when none does).</summary>
        public static int Matching(List<Token> tokens, int open)
        {
            int depth = 0, i = open;
            for (; i < tokens.Count; i++)
                if (tokens[i].Is("(")) depth++;
                else if (tokens[i].Is(")") && --depth == 0) break;
            return Math.Min(i, tokens.Count - 1);
        }

        /// <summary>The items of a SELECT's column list that are a CAST(... AS type) (type: BIT, DECIMAL, NVARCHAR ...; SQLite types none of them).</summary>
        public static HashSet<string> CastColumns(List<Token> s, string type)
        {
            // By the column's name (its alias, or its place when it has none and no * comes before
            // it): a * stands for many columns.
            var casts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int depth = 0, item = 0;
            bool cast = false, star = false;
            for (int i = 1; i < s.Count && s[0].Upper == "SELECT"; i++)
            {
                bool end = depth == 0 && (s[i].Is(",") || s[i].Upper == "FROM");
                if (end && cast)
                    casts.Add(s[i - 1].IsName && !s[i - 2].Is(".") ? s[i - 1].Name : star ? "" : "#" + item);
                if (end)
                {
                    cast = false;
                    item++;
                }
                if (depth == 0 && s[i].Upper == "FROM")
                    break;
                star |= s[i].Is("*");
                depth += s[i].Is("(") ? 1 : s[i].Is(")") ? -1 : 0;
                if (s[i].Upper == type && s[i - 1].Upper == "AS" && i + 1 < s.Count && (s[i + 1].Is(")") || s[i + 1].Is("(")))
                    cast = true;
            }
            return casts;
        }

        // Functions whose value has the type of their arguments: their columns make an expression's type.
        private static readonly HashSet<string> TypeKeeping = new HashSet<string> { "SUM", "AVG", "MIN", "MAX", "ISNULL", "IFNULL", "COALESCE", "ABS", "ROUND", "FLOOR", "CEILING" };
        private static readonly HashSet<string> ValueBefore = new HashSet<string> { "SELECT", "DISTINCT", "TOP", "CASE", "WHEN", "THEN", "ELSE", "AND", "OR", "NOT" };
        private static readonly HashSet<string> ClauseWords = new HashSet<string> { "WHERE", "JOIN", "LEFT", "RIGHT", "INNER", "OUTER", "FULL", "CROSS", "ON", "GROUP", "ORDER", "HAVING", "UNION", "WITH", "OPTION" };

        /// <summary>
        /// The operands whose values make up each select item, by the item's column name (its alias, or
        /// its place when it has none and no * comes before it, as CastColumns names them): the columns
        /// ([table or alias, or null; column]) and the types of CASTs to DECIMAL ([type]) in its
        /// arithmetic, CASE results and type-keeping functions (SUM, MIN, ISNULL, ...). Columns only
        /// compared (CASE column WHEN, WHEN ... THEN) or given to other functions give none; a subquery
        /// gives its own item's. SQL Server types an expression by them (over a DECIMAL column: decimal),
        /// SQLite by the integer or real its values are.
        /// </summary>
        public static Dictionary<string, List<string[]>> ItemOperands(List<Token> s)
        {
            var names = new List<string>();
            var items = PlaceOperands(s, names);
            var byName = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
                if (item.Key < names.Count && names[item.Key] != null)
                    byName[names[item.Key]] = item.Value;
            return byName;
        }

        /// <summary>ItemOperands by the items' places; names takes each item's column name (null: unknown).</summary>
        private static Dictionary<int, List<string[]>> PlaceOperands(List<Token> s, List<string> names)
        {
            var items = new Dictionary<int, List<string[]>>();
            var cases = new Stack<bool>();
            bool compared = false, star = false;
            Func<int, string> name = end => s[end - 1].IsName && !s[end - 2].Is(".") ? s[end - 1].Name : star ? null : "#" + names.Count;
            int i = 1;
            for (int item = 0, depth = 0; i < s.Count && s[0].Upper == "SELECT" && !(depth == 0 && s[i].Upper == "FROM"); i++)
            {
                bool call = i + 1 < s.Count && s[i + 1].Is("(");
                star |= depth == 0 && s[i].Is("*") && (s[i - 1].Is(".") || s[i - 1].Is(",") || s[i - 1].Upper == "SELECT" || s[i - 1].Upper == "DISTINCT");
                if (depth == 0 && s[i].Is(","))
                {
                    names.Add(name(i));
                    item++;
                }
                else if (s[i].Upper == "CASE")
                {
                    cases.Push(compared);
                    compared = true;
                }
                else if (s[i].Upper == "WHEN" || s[i].Upper == "THEN" || s[i].Upper == "ELSE")
                    compared = s[i].Upper == "WHEN";
                else if (s[i].Upper == "END" && cases.Count > 0)
                    compared = cases.Pop();
                else if (s[i].Upper == "CAST" && call)
                {
                    int close = Matching(s, i + 1), type = s.FindLastIndex(close, close - i, t => t.Upper == "AS") + 1;
                    if (!compared && type > 0 && s[type].Upper == "DECIMAL")
                        Operands(items, item).Add(new[] { string.Concat(s.Skip(type).Take(close - type).Select(t => t.Text)) });
                    i = close;
                    continue;
                }
                else if (s[i].IsName && call && !TypeKeeping.Contains(s[i].Name.ToUpperInvariant()) || s[i].Is("(") && i + 1 < s.Count && s[i + 1].Upper == "SELECT")
                {
                    int close = Matching(s, call ? i + 1 : i);
                    // A subquery's value is its own item's: its operands, by the tables it reads (any of them for a bare column).
                    if (!call && !compared)
                    {
                        var sub = s.GetRange(i + 1, close - i - 1);
                        var subTables = FromTables(sub);
                        foreach (var o in PlaceOperands(sub, new List<string>()).TryGetValue(0, out var first) ? first : new List<string[]>())
                            if (o.Length == 1 || o[0] != null)
                                Operands(items, item).Add(o.Length == 1 ? o : new[] { subTables.TryGetValue(o[0], out string table) ? table : o[0], o[1] });
                            else
                                Operands(items, item).AddRange(subTables.Values.Distinct().Select(table => new[] { table, o[1] }));
                    }
                    i = close;
                    continue;
                }
                // A name after a value (a name, a number, a closing parenthesis) or AS is the item's alias.
                else if (s[i].IsName && !call && !compared && !(s[i - 1].Is(")") || s[i - 1].Kind == TokenKind.Number || s[i - 1].IsName && !ValueBefore.Contains(s[i - 1].Upper ?? "")))
                {
                    bool qualified = i + 2 < s.Count && s[i + 1].Is(".") && s[i + 2].IsName;
                    Operands(items, item).Add(qualified ? new[] { s[i].Name, s[i + 2].Name } : new[] { null, s[i].Name });
                    i += qualified ? 2 : 0;
                }
                depth += s[i].Is("(") ? 1 : s[i].Is(")") ? -1 : 0;
            }
            if (i > 2)
                names.Add(name(i));
            return items;
        }

        private static List<string[]> Operands(Dictionary<int, List<string[]>> items, int item)
        {
            if (!items.ContainsKey(item))
                items[item] = new List<string[]>();
            return items[item];
        }

        /// <summary>The tables a SELECT reads (FROM, JOIN), by their alias and their name.</summary>
        public static Dictionary<string, string> FromTables(List<Token> s)
        {
            var tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool from = false, select = s.Count > 0 && s[0].Upper == "SELECT";
            for (int i = 1, depth = 0; i < s.Count && select; i++)
            {
                depth += s[i].Is("(") ? 1 : s[i].Is(")") ? -1 : 0;
                if (depth != 0)
                    continue;
                if (ClauseWords.Contains(s[i].Upper ?? "") && s[i].Upper != "JOIN")
                    from = false;
                if ((s[i].Upper == "FROM" || s[i].Upper == "JOIN" || from && s[i].Is(",")) && i + 1 < s.Count && s[i + 1].IsName)
                {
                    from = s[i].Upper != "JOIN";
                    for (i++; i + 2 < s.Count && s[i + 1].Is(".") && s[i + 2].IsName; i += 2) { } // db.dbo.table
                    string table = s[i].Name;
                    tables[table] = table;
                    int alias = i + 1 < s.Count && s[i + 1].Upper == "AS" ? i + 2 : i + 1;
                    if (alias < s.Count && s[alias].IsName && !ClauseWords.Contains(s[alias].Upper ?? ""))
                        tables[s[alias].Name] = table;
                }
            }
            return tables;
        }

        public static string Unquote(string literal) => literal.Substring(1, literal.Length - 2).Replace("''", "'");

        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var lead = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    lead.Append(c);
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n')
                        i++;
                    lead.Append(' ');
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    lead.Append(' ');
                    continue;
                }
                var token = new Token { Lead = lead.ToString() };
                lead.Clear();
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                    start = ++i;
                if (sql[i] == '\'')
                {
                    for (i++; i < n && !(sql[i] == '\'' && (i + 1 >= n || sql[i + 1] != '\'')); i++)
                        if (sql[i] == '\'')
                            i++;
                    token.Kind = TokenKind.Text;
                    token.Text = sql.Substring(start, Math.Min(i + 1, n) - start);
                    i++;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var name = new StringBuilder();
                    for (i++; i < n && !(sql[i] == close && (i + 1 >= n || sql[i + 1] != close)); i++)
                    {
                        if (sql[i] == close)
                            i++;
                        name.Append(sql[i]);
                    }
                    i++;
                    token.Kind = TokenKind.Quoted;
                    token.Text = "\"" + name.ToString().Replace("\"", "\"\"") + "\"";
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    token.Kind = TokenKind.Number;
                    token.Text = sql.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
                {
                    for (i++; i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '@' || sql[i] == '$'); i++) { }
                    token.Kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                    token.Text = sql.Substring(start, i - start);
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : null;
                    i += two == "<>" || two == "!=" || two == ">=" || two == "<=" ? 2 : 1;
                    token.Kind = TokenKind.Symbol;
                    token.Text = sql.Substring(start, i - start);
                }
                tokens.Add(token);
            }
            return tokens;
        }

        /// <summary>Splits a batch at ';' and where a new statement begins without one.</summary>
        public static List<List<Token>> Split(string sql)
        {
            var statements = new List<List<Token>>();
            var current = new List<Token>();
            int depth = 0, cases = 0;
            foreach (var token in Tokenize(sql))
            {
                if (token.Is("("))
                    depth++;
                else if (token.Is(")"))
                    depth--;
                // CASE ... ELSE ... END is an expression; IF's ELSE and BEGIN's END stand alone.
                bool inCase = cases > 0 && (token.Upper == "ELSE" || token.Upper == "END");
                if (token.Upper == "CASE")
                    cases++;
                else if (token.Upper == "END" && cases > 0)
                    cases--;
                if (depth == 0 && current.Count > 0 && token.Kind == TokenKind.Word && !inCase)
                {
                    string first = current[0].Upper, word = token.Upper;
                    // CREATE and IF statements hold further statement words; they end at ';' only.
                    // DROP TABLE IF EXISTS keeps its IF.
                    bool begins = first != "CREATE" && first != "ALTER" && !(word == "IF" && current[current.Count - 1].Upper == "TABLE")
                        && (StatementWords.Contains(word) && !(word == "SET" && (first == "UPDATE" || first == "MERGE"))
                            || DataWords.Contains(word) && StatementWords.Contains(first)
                            || word == "SELECT" && first == "SELECT" && !new[] { "UNION", "ALL", "EXCEPT", "INTERSECT" }.Contains(current[current.Count - 1].Upper));
                    if (begins)
                    {
                        statements.Add(current);
                        current = new List<Token>();
                    }
                }
                if (token.Is(";"))
                {
                    if (current.Count > 0)
                        statements.Add(current);
                    current = new List<Token>();
                    continue;
                }
                current.Add(token);
            }
            if (current.Count > 0)
                statements.Add(current);
            return statements;
        }

        /// <summary>The parameter DB_NAME() becomes.</summary>
        public const string CurrentDatabase = "@current_database";

        /// <summary>
        /// The statement in SQLite's dialect. Collects the variables it uses and tells whether it reads the
        /// list of databases.
        /// </summary>
        public static string ToSqlite(List<Token> input, ISet<string> variables, out bool readsDatabases)
        {
            readsDatabases = false;
            var tokens = new List<Token>(input.Select(t => new Token { Kind = t.Kind, Text = t.Text, Lead = t.Lead }));
            bool createTable = tokens.Count > 1 && tokens[0].Upper == "CREATE" && tokens[1].Upper == "TABLE";
            // ALTER INDEX ALL ON t REBUILD and DBCC SHRINKDATABASE: SQLite's REINDEX t and VACUUM.
            if (tokens[0].Upper == "ALTER" && tokens.Count > 4 && tokens[1].Upper == "INDEX" && tokens[tokens.Count - 1].Upper == "REBUILD")
                return "REINDEX " + tokens[tokens.Count - 2].Text;
            if (tokens[0].Upper == "DBCC" && tokens.Count > 1 && tokens[1].Upper == "SHRINKDATABASE")
                return "VACUUM";
            // DBCC CHECKIDENT ('t', RESEED, n): the next key of t follows n.
            if (tokens[0].Upper == "DBCC" && tokens.Count > 7)
                return "UPDATE sqlite_sequence SET seq = " + tokens[7].Text + " WHERE name = " + tokens[3].Text;
            // INSERT t ... and DELETE t ...: SQLite wants INTO and FROM.
            if ((tokens[0].Upper == "INSERT" || tokens[0].Upper == "DELETE") && tokens.Count > 1 && tokens[1].Upper != "INTO" && tokens[1].Upper != "FROM")
                tokens.Insert(1, new Token { Kind = TokenKind.Word, Text = tokens[0].Upper == "INSERT" ? "INTO" : "FROM", Lead = " " });
            if (tokens[0].Upper == "INSERT")
            {
                // INSERT INTO t (columns) (SELECT ...): SQLite takes the SELECT without parentheses.
                int open = tokens.FindIndex(t => t.Is("("));
                if (open > 0 && !tokens[open + 1].Is("SELECT"))
                    open = Matching(tokens, open) + 1;
                if (open > 0 && open + 1 < tokens.Count && tokens[open].Is("(") && tokens[open + 1].Is("SELECT"))
                {
                    tokens.RemoveAt(Matching(tokens, open));
                    tokens[open + 1].Lead = tokens[open].Lead;
                    tokens.RemoveAt(open);
                }
            }
            // LIMIT clauses waiting for the end of their SELECT, by parenthesis depth.
            var limits = new Dictionary<int, List<Token>>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                var t = tokens[i];
                Token next = i + 1 < tokens.Count ? tokens[i + 1] : null;
                if (t.Is("("))
                    depth++;
                else if (t.Is(")"))
                {
                    if (limits.TryGetValue(depth, out var closing))
                    {
                        tokens.InsertRange(i, closing);
                        i += closing.Count;
                        limits.Remove(depth);
                    }
                    depth--;
                }
                else if (t.Kind == TokenKind.Variable)
                {
                    if (t.Text.Equals("@@VERSION", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Kind = TokenKind.Word;
                        t.Text = "SERVERPROPERTY('Version')";
                    }
                    else if (t.Text.Equals("@@MAX_PRECISION", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Kind = TokenKind.Number;
                        t.Text = "38";
                    }
                    else if (t.Text.Equals("@@SERVICENAME", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Kind = TokenKind.Text;
                        t.Text = "'MSSQLSERVER'";
                    }
                    else if (t.Text.Equals("@@MICROSOFTVERSION", StringComparison.OrdinalIgnoreCase))
                    {
                        t.Kind = TokenKind.Number;
                        t.Text = ((15 << 24) | 2000).ToString();
                    }
                    else
                    {
                        t.Text = t.Text.ToLowerInvariant();
                        variables.Add(t.Text);
                    }
                }
                else if (t.IsName && next != null && next.Is(".") && i + 2 < tokens.Count
                    && (t.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || t.Name.Equals("sys", StringComparison.OrdinalIgnoreCase)
                        || (i + 3 < tokens.Count && tokens[i + 2].IsName && (tokens[i + 2].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || tokens[i + 2].Name.Equals("sys", StringComparison.OrdinalIgnoreCase)) && tokens[i + 3].Is("."))))
                {
                    // database.dbo.name, dbo.name and sys.name: the schema and database go; sys.databases and
                    // sysdatabases are the temporary list of databases.
                    int drop = t.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || t.Name.Equals("sys", StringComparison.OrdinalIgnoreCase) ? 2 : 4;
                    bool sys = t.Name.Equals("sys", StringComparison.OrdinalIgnoreCase) || (drop == 4 && tokens[i + 2].Name.Equals("sys", StringComparison.OrdinalIgnoreCase));
                    string database = drop == 4 ? "'" + t.Name.Replace("'", "''") + "'" : CurrentDatabase;
                    tokens[i + drop].Lead = t.Lead;
                    tokens.RemoveRange(i, drop);
                    if (sys && tokens[i].Name.Equals("databases", StringComparison.OrdinalIgnoreCase))
                        tokens[i].Text = "sysdatabases";
                    else if (sys && tokens[i].Name.Equals("tables", StringComparison.OrdinalIgnoreCase))
                        tokens[i].Text = "(SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')"; // the database's tables
                    else if (sys && tokens[i].Name.Equals("database_files", StringComparison.OrdinalIgnoreCase))
                    {
                        // The files of the database it is named with, else of the session's.
                        tokens[i].Text = "(SELECT * FROM temp.master_files WHERE name = " + database + " COLLATE NOCASE)";
                        if (database == CurrentDatabase)
                            variables.Add(CurrentDatabase);
                        readsDatabases = true;
                    }
                    else if (sys)
                    {
                        tokens[i].Text = "temp." + tokens[i].Text;
                        readsDatabases = true;
                    }
                    i--;
                }
                else if (t.IsName && t.Name.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase) && !(i > 0 && tokens[i - 1].Is(".")))
                {
                    t.Kind = TokenKind.Word;
                    t.Text = "temp.sysdatabases";
                    readsDatabases = true;
                }
                else if (createTable && t.Kind == TokenKind.Word && TextTypes.Contains(t.Upper) && i > 0 && tokens[i - 1].IsName)
                {
                    // Text and GUID columns compare without case, as on the server (default collation).
                    int end = i;
                    if (next != null && next.Is("("))
                        while (end < tokens.Count - 1 && !tokens[end].Is(")"))
                            end++;
                    if (end + 1 >= tokens.Count || tokens[end + 1].Upper != "COLLATE")
                        tokens.Insert(end + 1, new Token { Kind = TokenKind.Word, Text = "COLLATE NOCASE", Lead = " " });
                }
                else if (createTable && t.Upper == "IDENTITY")
                {
                    // int IDENTITY(1,1) [PRIMARY KEY]: SQLite's numbered key.
                    tokens[i - 1].Text = "INTEGER";
                    t.Text = "PRIMARY KEY AUTOINCREMENT";
                    int end = next != null && next.Is("(") ? Matching(tokens, i + 1) : i;
                    if (end + 2 < tokens.Count && tokens[end + 1].Upper == "PRIMARY")
                        end += 2;
                    tokens.RemoveRange(i + 1, end - i);
                }
                else if (t.Upper == "DB_NAME" && next != null && next.Is("(") && i + 2 < tokens.Count && tokens[i + 2].Is(")"))
                {
                    // DB_NAME(): the session's database, which the batch gives as a parameter.
                    t.Kind = TokenKind.Variable;
                    t.Text = CurrentDatabase;
                    variables.Add(t.Text);
                    tokens.RemoveRange(i + 1, 2);
                }
                else if (t.Kind == TokenKind.Word && t.Upper != "TOP" && next != null && next.Is("("))
                {
                    if (t.Upper == "CONVERT")
                    {
                        // CONVERT(type, value[, style]): CAST(value AS type).
                        int close = Matching(tokens, i + 1), comma = i + 2;
                        for (int d = 0; comma < close && !(d == 0 && tokens[comma].Is(",")); comma++)
                            d += tokens[comma].Is("(") ? 1 : tokens[comma].Is(")") ? -1 : 0;
                        int end = close;
                        for (int k = comma + 1, d = 0; k < close; k++)
                        {
                            d += tokens[k].Is("(") ? 1 : tokens[k].Is(")") ? -1 : 0;
                            if (d == 0 && tokens[k].Is(",")) { end = k; break; }
                        }
                        var type = tokens.GetRange(i + 2, comma - i - 2);
                        var value = tokens.GetRange(comma + 1, end - comma - 1);
                        var cast = new List<Token>(value) { new Token { Kind = TokenKind.Word, Text = "AS", Lead = " " } };
                        type[0].Lead = " ";
                        cast.AddRange(type);
                        tokens.RemoveRange(i + 2, close - i - 2);
                        tokens.InsertRange(i + 2, cast);
                        t.Text = "CAST";
                        i--;
                        continue;
                    }
                    if (t.Upper == "SCOPE_IDENTITY")
                        t.Text = "last_insert_rowid";
                    else if (t.Upper == "OBJECT_ID" && tokens[i + 2].Kind != TokenKind.Text && !(tokens[i + 2].Kind == TokenKind.Variable && tokens[i + 3].Is(")")))
                    {
                        // OBJECT_ID(database.schema.table computed[, type]): the table among those of every database.
                        int close = Matching(tokens, i + 1), comma = tokens.FindIndex(i + 2, x => x.Is(","));
                        if (comma > 0 && comma < close)
                            tokens.RemoveRange(comma, close - comma);
                        foreach (var plus in tokens.GetRange(i + 2, Math.Min(comma > 0 ? comma : close, Matching(tokens, i + 1)) - i - 2).Where(x => x.Is("+")))
                            plus.Text = "||"; // a name is text
                        t.Text = "(SELECT 1 FROM temp.objects WHERE object_name =";
                        tokens.Insert(Matching(tokens, i + 1) + 1, new Token { Kind = TokenKind.Symbol, Text = ")", Lead = "" });
                        readsDatabases = true;
                    }
                    else if (t.Upper == "OBJECT_ID")
                    {
                        // OBJECT_ID(name) or OBJECT_ID(@name): the number of the table in SQLite's schema, or NULL.
                        tokens.Insert(Matching(tokens, i + 1) + 1, new Token { Kind = TokenKind.Symbol, Text = ")", Lead = "" });
                        t.Text = "(SELECT rowid FROM sqlite_master WHERE type = 'table' AND name =";
                    }
                    else if (t.Upper == "ISNULL")
                        t.Text = "IFNULL";
                    else if ((t.Upper == "DATEADD" || t.Upper == "DATEDIFF") && i + 2 < tokens.Count && tokens[i + 2].Kind == TokenKind.Word)
                    {
                        tokens[i + 2].Kind = TokenKind.Text;
                        tokens[i + 2].Text = "'" + tokens[i + 2].Text + "'";
                    }
                }
                else if (t.Upper == "TOP" && i > 0 && (tokens[i - 1].Upper == "SELECT" || tokens[i - 1].Upper == "DISTINCT") && next != null)
                {
                    // SELECT TOP n / TOP (n) ... becomes ... LIMIT n at the end of that SELECT.
                    int count = next.Is("(") ? Matching(tokens, i + 1) - i + 1 : 2;
                    var limit = new List<Token> { new Token { Kind = TokenKind.Word, Text = "LIMIT", Lead = " " } };
                    limit.AddRange(tokens.GetRange(i + 1, count - 1));
                    limit[1].Lead = " ";
                    foreach (var v in limit.Where(x => x.Kind == TokenKind.Variable))
                    {
                        v.Text = v.Text.ToLowerInvariant();
                        variables.Add(v.Text);
                    }
                    limits[depth] = limit;
                    if (i + count < tokens.Count)
                        tokens[i + count].Lead = t.Lead;
                    tokens.RemoveRange(i, count);
                    i--;
                }
                else if (!createTable && t.Upper == "DATETIME" && i > 0 && tokens[i - 1].Upper == "AS")
                    t.Text = "TEXT"; // CAST(.. AS datetime): dates stay the text they are kept as
                else if (t.Upper == "COLLATE" && next != null && (next.Upper == "CATALOG_DEFAULT" || next.Upper == "DATABASE_DEFAULT"))
                {
                    tokens.RemoveRange(i, 2);
                    i--;
                }
                else if (t.Upper == "SYSNAME")
                    t.Text = "nvarchar(128)";
                else if (!createTable && t.Upper == "UNIQUEIDENTIFIER" && i > 0 && tokens[i - 1].Upper == "AS")
                    t.Text = "TEXT"; // CAST(.. AS uniqueidentifier): the stand-in keeps GUIDs as text (SQLite's numeric affinity would make 0 of them)
                else if (t.Upper == "MAX" && next != null && next.Is(")") && i > 1 && tokens[i - 1].Is("(")
                    && (TextTypes.Contains(tokens[i - 2].Upper ?? "") || tokens[i - 2].Upper == "VARBINARY"))
                    t.Text = "2147483647"; // nvarchar(max): SQLite takes a number only
            }
            if (limits.TryGetValue(0, out var rest))
                tokens.AddRange(rest);
            var sql = new StringBuilder();
            foreach (var t in tokens)
                sql.Append(t.Lead).Append(t.Text);
            return sql.ToString();
        }
    }
}
