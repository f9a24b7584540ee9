using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using SortOrder = System.Windows.Forms.SortOrder;

namespace IxtaVik
{
	/// <summary>
	/// Builds and runs the T-SQL of one table of a session's database: select, insert, update and
	/// delete from the table's filter enums (SelFlt/FrnFlt/UpdFlt/GrpFlt/SumFlt/CountFlt), the
	/// conditions of Criteria and the sort of Order; values always go as parameters. Setting Table
	/// starts over (filters, criteria, order and data row); Reset does the same for the current
	/// table; a command's criteria are its own (the next command starts without them). Commands run on the session's connection and transaction (IDBInfo) and report their
	/// state through its CheckState.
	/// </summary>
	public class TzDBManager
	{
		private readonly IDBInfo dbInfo;
		private readonly bool useTransaction;
		private TzTable table;
		private TzTableInfo tableInfo;
		private TzFilter selFlt, frnFlt, updFlt, grpFlt, sumFlt, countFlt;
		private TzCriteria criteria;
		private TzOrder order;
		private TzDataRow dataRow;
		private SqlCommand command;
		private SqlTransaction ownTransaction;
		private readonly Dictionary<TzFieldParam, object> fieldParams = new Dictionary<TzFieldParam, object>();

		/// <summary>Exceptions of a command are turned into its error (else they are thrown).</summary>
		public bool catchExceptions = true;
		/// <summary>TOP n of the next selects (0: all rows).</summary>
		public int TopValue { get; set; }
		public int CommandTimeout { get; set; }
		public bool CheckLicense { get; set; }
		/// <summary>CheckLicense turns on again after each command.</summary>
		public bool AutoResetCheckLicense { get; set; }
		/// <summary>Inserts and updates write the session's database id into a dbID column; selects give it as their dbID column.</summary>
		public bool AutoSetDBID { get; set; }
		/// <summary>The key of the last row inserted.</summary>
		public int LastID { get; private set; }
		public Guid LastGuid { get; private set; }

		public TzDBManager(IDBInfo dbInfo, bool useTransaction = true)
		{
			this.dbInfo = dbInfo;
			this.useTransaction = useTransaction;
			CheckLicense = true;
			AutoResetCheckLicense = true;
			Reset();
		}

		public TzDBManager(IDBInfo dbInfo, TzTable table) : this(dbInfo)
		{
			Table = table;
		}

		/// <summary>A manager for a table given as Enum (a TzTable member).</summary>
		public TzDBManager(IDBInfo dbInfo, Enum table) : this(dbInfo, (TzTable)table)
		{
		}

		/// <summary>A manager for the table of row, writing row.</summary>
		public TzDBManager(IDBInfo dbInfo, TzDataRow row) : this(dbInfo)
		{
			DataRow = row;
		}

		public IDBInfo DBInfo { get { return dbInfo; } }

		/// <summary>The table (a TzTable member; callers give it as Enum).</summary>
		public Enum Table
		{
			get { return table; }
			set
			{
				table = (TzTable)value;
				tableInfo = TzTableProvider.Instance[table];
				dataRow = null;
				insertedKey = null;
				Reset();
			}
		}

		public TzDBManager SetTable(TzTable table)
		{
			Table = table;
			return this;
		}

		public TzDBManager GetManager()
		{
			return this;
		}

		/// <summary>The columns of a select (all of the table unless set).</summary>
		public TzFilter SelFlt { get { return selFlt; } set { selFlt = value is TzSelectionFilter.AllColumns ? NewFilter().All : value ?? NewFilter(); } }
		/// <summary>Looked up or computed columns of a select (none unless set).</summary>
		public TzFilter FrnFlt { get { return frnFlt; } set { frnFlt = value ?? NewFrnFilter(); } }
		/// <summary>The columns an update writes (all but the key unless set: unset, it reads empty, so "|=" names the only ones).</summary>
		public TzFilter UpdFlt { get { return updFlt ?? NewFilter(); } set { updFlt = value ?? NewFilter(); } }
		public TzFilter GrpFlt { get { return grpFlt; } set { grpFlt = value ?? NewFilter(); } }
		public TzFilter SumFlt { get { return sumFlt; } set { sumFlt = value ?? NewFilter(); } }
		public TzFilter CountFlt { get { return countFlt; } set { countFlt = value ?? NewFilter(); } }
		public TzCriteria Criteria { get { return criteria; } set { criteria = value ?? new TzCriteria(); } }
		public TzOrder Order { get { return order; } set { order = value ?? new TzOrder(); } }

		/// <summary>The row an insert or update writes (a new one of the table; none while no table is set); setting it takes its table.</summary>
		public TzDataRow DataRow
		{
			get
			{
				if (dataRow == null && table != TzTable.NULL)
					dataRow = new TzDataRow(table);
				return dataRow;
			}
			set
			{
				if (value != null && value.TableInfo != null && value.TableEnum != table)
					Table = value.TableEnum;
				dataRow = value;
			}
		}

		/// <summary>A hand-written command, run by dbExec and dbFill.</summary>
		public string CommandText
		{
			get { return Command.CommandText; }
			set { Command.CommandText = value; }
		}

		public SqlParameterCollection CommandParameters { get { return Command.Parameters; } }

		private SqlCommand Command
		{
			get
			{
				if (command == null)
					command = new SqlCommand();
				return command;
			}
		}

		private TzFilter NewFilter()
		{
			return new TzFilter(tableInfo == null ? null : tableInfo.FilterType);
		}

		private TzFilter NewFrnFilter()
		{
			return new TzFilter(tableInfo == null ? null : tableInfo.FrnFilterType);
		}

		/// <summary>Starts over on the current table: all columns selected, every column but the key updated.</summary>
		public void Reset()
		{
			selFlt = NewFilter().All;
			frnFlt = NewFrnFilter();
			updFlt = null;
			grpFlt = NewFilter();
			sumFlt = NewFilter();
			countFlt = NewFilter();
			criteria = new TzCriteria();
			order = new TzOrder();
			TopValue = 0;
			command = null;
		}

		/// <summary>A value of the calculated columns (sent as parameter @name of the TzFieldParam).</summary>
		public void SetParam(TzFieldParam param, object value)
		{
			fieldParams[param] = value;
		}

		public TzDBManager AddCriteria(Enum field, TzSQLOperator op, object value)
		{
			criteria.Add(field, op, value);
			return this;
		}

		/// <summary>Adds the condition only when add is true.</summary>
		public TzDBManager AddCriteria(bool add, Enum field, TzSQLOperator op, object value)
		{
			if (add)
				criteria.Add(field, op, value);
			return this;
		}

		public void AddOrder(Enum field, SortOrder sortOrder = SortOrder.Ascending)
		{
			order.Add(field, sortOrder);
		}

		#region SQL building

		/// <summary>The SQL of one statement and its parameters.</summary>
		private class SqlBuilder
		{
			public readonly StringBuilder Text = new StringBuilder();
			public readonly List<SqlParameter> Parameters = new List<SqlParameter>();
			private int aliases;

			public string Param(object value)
			{
				string name = "@p" + Parameters.Count;
				if (value is TzDataCell)
					value = ((TzDataCell)value).Value;
				if (value is Enum)
					value = Convert.ToInt32(value);
				// A date before SQL's first date (DateTime.MinValue: no date) is SQL's first date.
				if (value is DateTime && (DateTime)value < SqlDateTime.MinValue.Value)
					value = SqlDateTime.MinValue.Value;
				Parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
				return name;
			}

			public string NewAlias()
			{
				return "R" + (++aliases);
			}
		}

		private static string Quote(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

		private string TableName
		{
			get
			{
				if (tableInfo == null)
					throw new InvalidOperationException("TzDBManager: no table set");
				return Quote(tableInfo.TableName);
			}
		}

		private static TzTableInfo TableOf(Enum field)
		{
			return TzTableProvider.Instance.GetTableInfo(field.GetType());
		}

		/// <summary>Whether a field is a column of the table itself (not looked up or computed).</summary>
		private static bool IsOwnColumn(TzTableInfo info, Enum field)
		{
			return info != null && field.GetType() == info.FilterType && !TzField.Get(field).IsReference;
		}

		/// <summary>
		/// The SQL of a field seen from a row of its table named alias: the column, the sub-select of a
		/// reference (through the reference's key to the key of the target's table) in its template,
		/// or the default value of a computed column.
		/// </summary>
		private string FieldExpr(SqlBuilder sql, Enum field, string alias)
		{
			TzField info = TzField.Get(field);
			TzReferenceAttribute reference = TzAttributProvider.GetAttribute<TzReferenceAttribute>(field);
			if (reference != null && reference.Key != null && reference.Target != null)
			{
				TzTableInfo target = TableOf(reference.Target);
				string inner = target == null ? "NULL" : target.TableName;
				if (target != null && target.PKey != null)
				{
					string targetAlias = sql.NewAlias();
					inner = "(SELECT TOP 1 " + FieldExpr(sql, reference.Target, targetAlias) + " FROM " + Quote(target.TableName) + " " + targetAlias
						+ " WHERE " + targetAlias + "." + Quote(TzField.Get(target.PKey).Name) + " = " + FieldExpr(sql, reference.Key, alias) + ")";
				}
				return string.IsNullOrEmpty(reference.Template) ? inner : reference.Template.Replace("<?>", inner).Replace("<@>", alias);
			}
			TzTableInfo own = TableOf(field);
			TzFieldAttribute computed = TzAttributProvider.GetAttribute<TzFieldAttribute>(field);
			string criterion;
			if (computed != null && computed.HasCriteria && criteriaSql.TryGetValue(computed.Criteria, out criterion))
				return string.Format(criterion, alias);
			if (own != null && field.GetType() == own.FrnFilterType)
			{
				object value = AutoSetDBID && info.Name == "dbID" ? dbInfo.DBID : info.DefaultValue;
				// A date column's default before SQL's first date (DateMin) is no date.
				if (value is DateTime && (DateTime)value < SqlDateTime.MinValue.Value)
					value = DBNull.Value;
				foreach (KeyValuePair<TzFieldParam, object> param in fieldParams)
					if (param.Key.ToString().Equals(info.Name, StringComparison.OrdinalIgnoreCase))
						value = param.Value;
				return "CAST(" + sql.Param(value) + " AS " + SqlType(info.Type) + ")";
			}
			if (own != null && own != tableInfo && alias == TableName)
				alias = Quote(own.TableName);
			return alias + "." + Quote(info.Name);
		}

		/// <summary>
		/// The SQL of the columns computed by a criterion (TzField with a TzCriteriaFilter), seen
		/// from a row of their table ({0}: its alias). An invoice's balance is its total less what
		/// the postings of other transactions on it (payments, not deleted) settled: a debtor's is lowered by
		/// credits, a creditor's by debits; an invoice is open while its balance is not 0.
		/// </summary>
		private static readonly Dictionary<TzCriteriaFilter, string> criteriaSql = new Dictionary<TzCriteriaFilter, string>
		{
			{ TzCriteriaFilter.invoice_ConfirmedBalance, InvoiceBalance("TotalAmount", "Amount") },
			{ TzCriteriaFilter.invoice_ConfirmedBalanceFC, InvoiceBalance("TotalAmountFC", "FCAmount") },
			// The balance with the payments not yet confirmed: no posting here awaits a confirmation, so it is the balance.
			{ TzCriteriaFilter.invoice_CustomNotConfirmedBalance, InvoiceBalance("TotalAmount", "Amount") },
			{ TzCriteriaFilter.invoice_CustomNotConfirmedBalanceFC, InvoiceBalance("TotalAmountFC", "FCAmount") },
			// The balance a party's figures read (GetPartyDetail, which sets a cutoff date): the balance (a payment after the cutoff is not left out).
			{ TzCriteriaFilter.invoice_CustomBalance, InvoiceBalance("TotalAmount", "Amount") },
			{ TzCriteriaFilter.invoice_CustomBalanceFC, InvoiceBalance("TotalAmountFC", "FCAmount") },
			{ TzCriteriaFilter.invoice_isOpen, "CAST(CASE WHEN " + InvoiceBalance("TotalAmount", "Amount") + " <> 0 THEN 1 ELSE 0 END AS bit)" },
			// A chart's item has a mirror when another item of its chart is a mirror item of its account.
			{ TzCriteriaFilter.coaTreeView_hasMirror, "CAST(CASE WHEN EXISTS (SELECT 1 FROM [COATreeView] m WHERE m.[CoaFID] = {0}.[CoaFID] AND m.[AccountFID] = {0}.[AccountFID]"
				+ " AND m.[Type] = " + (int)TzTreeItemType.AccountMirror + " AND m.[COATreeViewID] <> {0}.[COATreeViewID]) THEN 1 ELSE 0 END AS bit)" },
		};

		/// <summary>
		/// The greatest value of a column among its table's rows, those of the fiscal year and
		/// type the parameters FYearID and TType give when they are set (the last transaction of a
		/// year and kind).
		/// </summary>
		private string MaxValue(SqlBuilder sql, Enum field)
		{
			string max = "(SELECT MAX(m." + Quote(TzField.Get(field).Name) + ") FROM " + TableName + " m WHERE 1 = 1";
			foreach (KeyValuePair<TzFieldParam, object> param in fieldParams)
				if (param.Key == TzFieldParam.FYearID || param.Key == TzFieldParam.TType)
					max += " AND m." + Quote(param.Key == TzFieldParam.FYearID ? "FiscalYearFID" : "TransactionTypeFID") + " = " + sql.Param(param.Value);
			return max + ")";
		}

		/// <summary>An invoice's balance, typed decimal as SQL Server types the sum (a whole balance is no int: its readers cast it to decimal).</summary>
		private static string InvoiceBalance(string total, string amount)
		{
			return "CAST((IsNull({0}.[" + total + "], 0) + (CASE WHEN {0}.[PersonRoleFID] = " + (int)TzPersonRole.Debtor + " THEN 1 ELSE -1 END)"
				+ " * IsNull((SELECT SUM(CASE WHEN p.[IsDebit] = 1 THEN p.[" + amount + "] ELSE -p.[" + amount + "] END) FROM [Posting] p"
				+ " WHERE p.[InvoiceFID] = {0}.[InvoiceID] AND p.[TransactionFID] <> {0}.[InvoiceID]"
				+ " AND NOT EXISTS (SELECT 1 FROM [Transaction] t WHERE t.[TransactionID] = p.[TransactionFID] AND t.[IsDeleted] = 1)), 0)) AS decimal(19,4))";
		}

		private static string SqlType(Type type)
		{
			if (type == typeof(int))
				return "int";
			if (type == typeof(decimal))
				return "decimal(19,4)";
			if (type == typeof(bool))
				return "bit";
			if (type == typeof(DateTime))
				return "datetime";
			if (type == typeof(Guid))
				return "uniqueidentifier";
			if (type == typeof(byte[]))
				return "varbinary(max)";
			return "nvarchar(max)";
		}

		/// <summary>The SQL comparison of each TzSQLOperator, found by the names callers give it.</summary>
		private static readonly Lazy<Dictionary<TzSQLOperator, string>> operators = new Lazy<Dictionary<TzSQLOperator, string>>(() =>
		{
			string[][] groups =
			{
				new[] { "=", "Equal", "EqualTo", "Equals", "EqualsTo", "Equats", "Eq", "E", "OE", "soEqual", "seEqual", "eEqual", "isEqual", "IsEqual", "ISEQUALTO", "opEqu", "tzEqual" },
				new[] { "LIKE", "Like", "LIKE" },
				new[] { "NOT LIKE", "NotLike", "Unlike" },
				new[] { "<>", "NotEqual", "Unequal", "unequal", "notEqual", "NotEqualTo", "NE", "ne", "NEqual", "NotEquals", "NotEquats", "IsNot", "seDifferent", "soNotEqual" },
				new[] { ">=", "GreaterEqual", "greaterEqual", "EqualOrGreater", "GreaterOrEqual", "GREATEROREQUAL", "GreaterThanOrEqualTo", "GreaterThanOrEqual", "GreaterThanEqual", "greaterOrEqualThan", "GTE", "GE", "GOE", "MOREEQUAL", "Bigger_Equal", "soGreaterOrEqual", "eGreaterThanEqual", "EqualOrAboveThen" },
				new[] { "<=", "LessEqual", "lessEqual", "SmallerOrEqual", "SmallerEqual", "LessThanEqual", "LessThanOrEqualTo", "LessThanOrEqual", "lessOrEqualThan", "LessOrEqual", "LessOrEquals", "LESSOREQUAL", "LowerOrEqual", "LOWEREQUAL", "LTE", "LE", "soLessOrEqual", "opLessEqu", "isLessEqual", "EqualOrBelowThen" },
				new[] { "<", "Less", "LessThan", "Smaller", "L", "isLess", "eLessThan", "ULess" },
				new[] { ">", "Greater", "GreaterThan", "Gt", "UGreater" },
				new[] { "IN", "In", "IN", "soIn", "eIN", "opIn", "isIn", "InList", "inList", "InLst", "IsInList", "List", "ListEquals", "ContainedIn", "Contains", "memberIn", "EqualIn", "ArrayEqual", "tzInSet", "inMulti", "InOperator", "BelongsTo" },
				new[] { "NOT IN", "NotIn", "NotIN", "isNot_In" },
				new[] { "= OR NULL", "EqualToOrNull" },
			};
			Dictionary<TzSQLOperator, string> result = new Dictionary<TzSQLOperator, string>();
			foreach (string[] group in groups)
				foreach (string name in group.Skip(1))
					if (Enum.IsDefined(typeof(TzSQLOperator), name))
						result[(TzSQLOperator)Enum.Parse(typeof(TzSQLOperator), name)] = group[0];
			return result;
		});

		private static bool IsList(object value)
		{
			return value is IEnumerable && !(value is string) && !(value is byte[]);
		}

		private string Condition(SqlBuilder sql, TzCriteriaItem item, string alias)
		{
			if (item.Text != null)
				return item.Text;
			string field = FieldExpr(sql, item.Field, alias);
			string op;
			if (!operators.Value.TryGetValue(item.Operator, out op))
				throw new NotSupportedException("TzDBManager: operator " + item.Operator);
			if (item.OtherField is TzCriteriaFilter && (TzCriteriaFilter)item.OtherField == TzCriteriaFilter.MaxValue)
				return field + " " + op + " " + MaxValue(sql, item.Field);
			if (item.OtherField != null)
				return field + " " + (op == "= OR NULL" ? "=" : op) + " " + FieldExpr(sql, item.OtherField, alias);
			object value = item.Value is TzDataCell ? ((TzDataCell)item.Value).Value : item.Value;
			if (IsList(value) || op == "IN" || op == "NOT IN")
			{
				List<object> values = IsList(value) ? ((IEnumerable)value).Cast<object>().ToList() : new List<object> { value };
				bool notIn = op == "NOT IN" || op == "<>" || op == "NOT LIKE";
				if (values.Count == 0)
					return notIn ? "1 = 1" : "1 = 0";
				return field + (notIn ? " NOT IN (" : " IN (") + string.Join(", ", values.Select(v => sql.Param(v))) + ")";
			}
			bool isNull = value == null || value is DBNull;
			if (op == "= OR NULL")
				return isNull ? field + " IS NULL" : "(" + field + " = " + sql.Param(value) + " OR " + field + " IS NULL)";
			if (!(value is string) && (op == "LIKE" || op == "NOT LIKE"))
				op = op == "LIKE" ? "=" : "<>";
			if (isNull && (op == "=" || op == "<>" || op == "LIKE" || op == "NOT LIKE"))
				return field + (op == "=" || op == "LIKE" ? " IS NULL" : " IS NOT NULL");
			return field + " " + op + " " + sql.Param(value);
		}

		private void Where(SqlBuilder sql, string alias)
		{
			if (criteria.Count == 0)
				return;
			StringBuilder where = new StringBuilder();
			bool first = true;
			foreach (TzCriteriaItem item in criteria.Items)
			{
				if (item.IsEndGroup)
				{
					where.Append(")");
					continue;
				}
				if (!first)
					where.Append(item.JoinOperator.ToString().ToUpperInvariant().Contains("OR") ? " OR " : " AND ");
				if (item.IsBeginGroup)
				{
					where.Append("(");
					first = true;
					continue;
				}
				where.Append(Condition(sql, item, alias));
				first = false;
			}
			sql.Text.Append(" WHERE ").Append(where);
		}

		private static IEnumerable<Enum> Distinct(IEnumerable<Enum> fields)
		{
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Enum field in fields)
				if (names.Add(TzField.Get(field).Name))
					yield return field;
		}

		/// <summary>
		/// SELECT of SelFlt and FrnFlt (SumFlt and CountFlt columns summed or counted) grouped by
		/// GrpFlt (or by the plain columns when something is summed), with Criteria and Order.
		/// </summary>
		private SqlBuilder BuildSelect(bool distinct, IEnumerable<Enum> plain, bool allColumns = false)
		{
			SqlBuilder sql = new SqlBuilder();
			string alias = TableName;
			// The markers All, Empty and None of a filter (SelFlt |= X.All takes them too) are no columns.
			List<Enum> columns = Distinct(plain).Where(f => !TzFilter.IsMarker(f)).ToList();
			// Every member of the filter: all columns of the table, as the table has them.
			bool all = allColumns && tableInfo.FilterType != null && Enum.GetValues(tableInfo.FilterType).Cast<Enum>().All(f => selFlt.Contains(f));
			// Grouped, a select gives its groups and what it sums or counts (SQL Server takes no other column).
			if (grpFlt.Any())
			{
				all = false;
				columns.RemoveAll(f => !grpFlt.Contains(f) && !sumFlt.Contains(f) && !countFlt.Contains(f));
			}
			if (all)
				columns.RemoveAll(f => IsOwnColumn(tableInfo, f));
			// A member only named All, Empty or None (in a filter of all members) names no column.
			columns.RemoveAll(f => Enum.GetNames(f.GetType()).Where(n => f.Equals(Enum.Parse(f.GetType(), n))).All(n => n == "All" || n == "Empty" || n == "None"));
			List<string> items = new List<string>();
			List<string> plainExprs = new List<string>();
			foreach (Enum field in columns)
			{
				string expr = FieldExpr(sql, field, alias);
				string name = Quote(TzField.Get(field).Name);
				if (sumFlt.Contains(field))
					items.Add("SUM(" + expr + ") AS " + name);
				else if (countFlt.Contains(field))
					items.Add("COUNT(" + expr + ") AS " + name);
				else
				{
					items.Add(expr + " AS " + name);
					plainExprs.Add(expr);
				}
			}
			foreach (Enum field in Distinct(sumFlt.Concat(countFlt)).Where(f => !columns.Contains(f)))
				items.Add((sumFlt.Contains(field) ? "SUM(" : "COUNT(") + FieldExpr(sql, field, alias) + ") AS " + Quote(TzField.Get(field).Name));
			// Something is summed or counted: the plain columns are its groups (the table's own
			// columns as alias.* are not).
			bool summed = items.Count > plainExprs.Count;
			if (all || items.Count == 0)
				items.Insert(0, alias + ".*");
			sql.Text.Append("SELECT ");
			if (distinct)
				sql.Text.Append("DISTINCT ");
			if (TopValue > 0)
				sql.Text.Append("TOP ").Append(TopValue).Append(" ");
			sql.Text.Append(string.Join(", ", items)).Append(" FROM ").Append(alias);
			Where(sql, alias);
			List<string> groups = grpFlt.Select(f => FieldExpr(sql, f, alias)).ToList();
			if (groups.Count == 0 && summed && plainExprs.Count > 0)
				groups = plainExprs;
			if (groups.Count > 0)
				sql.Text.Append(" GROUP BY ").Append(string.Join(", ", groups));
			if (order.Count > 0)
				sql.Text.Append(" ORDER BY ").Append(string.Join(", ", order.Items.Select(o => FieldExpr(sql, o.Key, alias) + (o.Value == SortOrder.Descending ? " DESC" : ""))));
			return sql;
		}

		private IEnumerable<Enum> SelectColumns
		{
			get { return selFlt.Concat(frnFlt); }
		}

		/// <summary>The columns of the table itself, without duplicates.</summary>
		private List<Enum> OwnColumns(IEnumerable<Enum> fields)
		{
			return Distinct(fields.Where(f => IsOwnColumn(tableInfo, f))).ToList();
		}

		#endregion

		#region Execution

		private SqlTransaction Transaction
		{
			get { return ownTransaction ?? dbInfo.SQLTransaction; }
		}

		private SqlCommand CreateCommand(string text, IEnumerable<SqlParameter> parameters)
		{
			SqlCommand cmd = new SqlCommand(text, dbInfo.SQLConnection, Transaction);
			if (CommandTimeout > 0)
				cmd.CommandTimeout = CommandTimeout;
			foreach (SqlParameter p in parameters)
				cmd.Parameters.Add(p);
			foreach (KeyValuePair<TzFieldParam, object> param in fieldParams)
				if (!cmd.Parameters.Contains("@" + param.Key) && text.IndexOf("@" + param.Key, StringComparison.OrdinalIgnoreCase) >= 0)
					cmd.Parameters.AddWithValue("@" + param.Key, param.Value ?? DBNull.Value);
			return cmd;
		}

		/// <summary>Runs one command; SQL errors become the session's error for it.</summary>
		private TzCommandError Run(SqlCommand cmd, Action<SqlCommand> action)
		{
			try
			{
				action(cmd);
				return dbInfo.CheckState(cmd, null);
			}
			catch (SqlException ex)
			{
				if (!catchExceptions)
					throw;
				return dbInfo.CheckState(cmd, ex);
			}
			finally
			{
				if (AutoResetCheckLicense)
					CheckLicense = true;
			}
		}

		private TzCommandError Fill(SqlBuilder sql, string tableName, out DataTable dt)
		{
			return Fill(CreateCommand(sql.Text.ToString(), sql.Parameters), tableName, out dt);
		}

		private TzCommandError Fill(SqlCommand cmd, string tableName, out DataTable dt)
		{
			DataTable result = new DataTable(tableName);
			TzCommandError err = Run(cmd, c => new SqlDataAdapter(c).Fill(result));
			cmd.Parameters.Clear();
			dt = result;
			return err;
		}

		private TzCommandError Execute(SqlBuilder sql, out int rows)
		{
			int count = 0;
			TzCommandError err = Run(CreateCommand(sql.Text.ToString(), sql.Parameters), c => count = c.ExecuteNonQuery());
			rows = count;
			return err;
		}

		private static TzDataTable ToTzTable(DataTable dt)
		{
			return dt == null ? null : new TzDataTable(dt);
		}

		#endregion

		#region Select

		public TzCommandError dbSelect(out DataTable dt)
		{
			return Done(Fill(BuildSelect(false, SelectColumns, true), tableInfo.TableName, out dt));
		}

		public TzCommandError dbSelect(out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = dbSelect(out table);
			dt = ToTzTable(table);
			return err;
		}

		/// <summary>Selects the selection's columns and the given fields.</summary>
		public TzCommandError dbSelect(out DataTable dt, params Enum[] fields)
		{
			return Done(Fill(BuildSelect(false, Distinct(SelectColumns.Concat(fields)), true), tableInfo.TableName, out dt));
		}

		public TzCommandError dbSelectDistinct(out DataTable dt)
		{
			return Done(Fill(BuildSelect(true, SelectColumns, true), tableInfo.TableName, out dt));
		}

		public TzCommandError dbSelectDistinct(out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = dbSelectDistinct(out table);
			dt = ToTzTable(table);
			return err;
		}

		/// <summary>
		/// Runs a command for each part of at most 1000 values of the list condition holding values
		/// (SQL Server takes about 2100 parameters a command), up to the first error.
		/// </summary>
		private TzCommandError Split(IList values, Func<TzCommandError> run)
		{
			TzCriteriaItem listItem = criteria.Items.FirstOrDefault(i => ReferenceEquals(i.Value, values));
			TzCriteria all = criteria;
			TzCommandError err = TzCommandError.OK;
			try
			{
				for (int start = 0; err == TzCommandError.OK && (start == 0 || start < values.Count); start += 1000)
				{
					ArrayList part = new ArrayList();
					for (int i = start; i < Math.Min(start + 1000, values.Count); i++)
						part.Add(values[i]);
					criteria = new TzCriteria();
					foreach (TzCriteriaItem item in all.Items)
					{
						if (item != listItem)
							criteria.Items.Add(item);
						else
						{
							criteria.Add(item.Field, item.Operator, part, item.AsParameter);
							criteria.Items[criteria.Count - 1].JoinOperator = item.JoinOperator;
						}
					}
					err = run();
				}
			}
			finally
			{
				criteria = all;
			}
			return err;
		}

		/// <summary>A select whose list condition holds values, in parts (see Split), the rows joined.</summary>
		public TzCommandError dbSelectSplit(out TzDataTable dt, IList values, bool distinct)
		{
			DataTable result = null;
			TzCommandError err = Split(values, () =>
			{
				DataTable table;
				TzCommandError e = Fill(BuildSelect(distinct, SelectColumns, true), tableInfo.TableName, out table);
				if (result == null)
					result = table;
				else if (e == TzCommandError.OK)
					result.Merge(table);
				return e;
			});
			if (distinct && result != null)
				result = result.DefaultView.ToTable(true);
			dt = ToTzTable(result);
			return Done(err);
		}

		/// <summary>A delete whose list condition holds values, in parts (see Split).</summary>
		public TzCommandError dbDeleteSplit(IList values)
		{
			return Done(Split(values, dbDelete));
		}

		/// <summary>
		/// The GrpFlt columns with the sums of the SumFlt columns; without SumFlt columns the SelFlt
		/// columns are the ones summed (one row when there are no groups).
		/// </summary>
		public TzCommandError dbSum(out DataTable dt)
		{
			TzFilter sums = sumFlt;
			if (sumFlt.Count == 0)
				sumFlt = selFlt;
			try
			{
				return Done(Fill(BuildSelect(false, grpFlt.Concat(sumFlt)), tableInfo.TableName, out dt));
			}
			finally
			{
				sumFlt = sums;
			}
		}

		public TzCommandError dbCount(out int count)
		{
			SqlBuilder sql = new SqlBuilder();
			string counted = countFlt.Count == 0 ? "*" : FieldExpr(sql, countFlt.First(), TableName);
			sql.Text.Append("SELECT COUNT(" + counted + ") FROM ").Append(TableName);
			Where(sql, TableName);
			object result = null;
			TzCommandError err = Run(CreateCommand(sql.Text.ToString(), sql.Parameters), c => result = c.ExecuteScalar());
			count = result == null || result is DBNull ? 0 : Convert.ToInt32(result);
			return Done(err);
		}

		public TzCommandError dbCount(out bool any)
		{
			int count;
			TzCommandError err = dbCount(out count);
			any = count > 0;
			return err;
		}

		#endregion

		#region Insert, update, delete

		private void SetDBID()
		{
			if (AutoSetDBID && DataRow.Row.Table.Columns.Contains("dbID"))
				DataRow["dbID"].Value = dbInfo.DBID;
		}

		/// <summary>
		/// Inserts the set columns of DataRow (the others take the table's defaults). A Guid key is
		/// given (a new Guid when empty); any other key is numbered by the database unless withID
		/// (dbInsertWithID writes the key the row holds, dbInsert leaves the numbering to the
		/// database, as the import's managers tell them apart). The key is kept in LastID/LastGuid and,
		/// but for a row of a table keyed by it, in DataRow.
		/// </summary>
		private TzCommandError Insert(bool withID)
		{
			SetDBID();
			Enum pkey = tableInfo.PKey;
			string keyName = pkey == null ? null : TzField.Get(pkey).Name;
			bool guidKey = pkey != null && TzField.Get(pkey).Type == typeof(Guid);
			if (guidKey && DataRow[pkey].GuidValue == Guid.Empty)
				DataRow[pkey].Value = Guid.NewGuid();
			int id;
			bool numbered = pkey != null && !guidKey && !withID;
			SqlBuilder sql = new SqlBuilder();
			List<string> names = new List<string>(), values = new List<string>();
			foreach (Enum field in OwnColumns(Enum.GetValues(tableInfo.FilterType).Cast<Enum>()))
			{
				if (numbered && TzField.Get(field).Name == keyName || DataRow[field].IsNull)
					continue;
				names.Add(Quote(TzField.Get(field).Name));
				values.Add(sql.Param(DataRow[field].Value));
			}
			sql.Text.Append("INSERT INTO ").Append(TableName).Append(names.Count == 0 ? " DEFAULT VALUES" : " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", values) + ")");
			if (numbered)
				sql.Text.Append("; SELECT CAST(SCOPE_IDENTITY() AS int)");
			object newID = null;
			TzCommandError err = Run(CreateCommand(sql.Text.ToString(), sql.Parameters), c => newID = c.ExecuteScalar());
			if (err != TzCommandError.OK || pkey == null)
				return err;
			insertedKey = DataRow[pkey].Value;
			if (guidKey)
				LastGuid = DataRow[pkey].GuidValue;
			else if (numbered && newID != null && !(newID is DBNull))
			{
				insertedKey = LastID = Convert.ToInt32(newID);
				// A row of a table keyed by this column (an import's rows, found there by their
				// source keys) keeps its key there; the new one is LastID.
				DataColumn[] keys = DataRow.Row.Table.PrimaryKey;
				if (keys.Length != 1 || !string.Equals(keys[0].ColumnName, keyName, StringComparison.OrdinalIgnoreCase))
					DataRow[pkey].Value = LastID;
			}
			else if (int.TryParse(DataRow[pkey].StringValue, out id))
				LastID = id;
			return err;
		}

		/// <summary>
		/// Runs a write in the session's transaction or, when the manager was made with
		/// useTransaction and the session has none, in one of its own.
		/// </summary>
		private TzCommandError Write(Func<TzCommandError> write)
		{
			if (!useTransaction || Transaction != null)
				return Done(write());
			ownTransaction = dbInfo.SQLConnection.BeginTransaction();
			TzCommandError err = TzCommandError.SQLError;
			try
			{
				err = write();
			}
			finally
			{
				if (err == TzCommandError.OK)
					ownTransaction.Commit();
				else
					ownTransaction.Rollback();
				ownTransaction = null;
			}
			return Done(err);
		}

		/// <summary>
		/// A command's criteria hold for that command only: the next command on the table starts
		/// without them (the callers add the next command's conditions without setting the table again).
		/// </summary>
		private TzCommandError Done(TzCommandError err)
		{
			criteria = new TzCriteria();
			return err;
		}

		/// <summary>The rows just written, read back by the key (insert) or the criteria (update).</summary>
		private TzCommandError SelectBack(out DataTable dt, bool byKey)
		{
			dt = null;
			if (selFlt.Count == 0 && frnFlt.Count == 0)
				return TzCommandError.OK;
			TzCriteria saved = criteria;
			if (byKey)
			{
				criteria = new TzCriteria();
				criteria.Add(tableInfo.PKey, TzSQLOperator.Equal, insertedKey);
			}
			TzCommandError err = dbSelect(out dt);
			criteria = saved;
			return err;
		}

		private object insertedKey;

		/// <summary>An insert (see Insert) and the row read back with SelFlt/FrnFlt, in one write.</summary>
		private TzCommandError InsertAndRead(bool withID, out DataTable dt)
		{
			DataTable table = null;
			TzCommandError err = Write(() =>
			{
				TzCommandError e = Insert(withID);
				return e != TzCommandError.OK ? e : SelectBack(out table, true);
			});
			dt = table;
			return err;
		}

		public TzCommandError dbInsert()
		{
			return Write(() => Insert(false));
		}

		public TzCommandError dbInsert(out DataTable dt)
		{
			return InsertAndRead(false, out dt);
		}

		public TzCommandError dbInsert(out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = InsertAndRead(false, out table);
			dt = ToTzTable(table);
			return err;
		}

		/// <summary>Inserts DataRow with the key it holds.</summary>
		public TzCommandError dbInsertWithID()
		{
			return Write(() => Insert(true));
		}

		public TzCommandError dbInsertWithID(out DataTable dt)
		{
			return InsertAndRead(true, out dt);
		}

		public TzCommandError dbInsertWithID(out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = InsertAndRead(true, out table);
			dt = ToTzTable(table);
			return err;
		}

		/// <summary>
		/// UPDATE of the UpdFlt columns that DataRow holds a value for, where Criteria hold (or,
		/// without criteria, for the key of the row inserted into the table, else every row, as
		/// the version of a database in its one-row DBInfo).
		/// </summary>
		public TzCommandError dbUpdate()
		{
			int rows;
			return Write(() => Update(out rows));
		}

		private TzCommandError Update(out int rows)
		{
			rows = 0;
			TzFilter filter = updFlt ?? (tableInfo.PKey != null ? NewFilter().All ^ tableInfo.PKey : NewFilter().All);
			if (AutoSetDBID && DataRow.Row.Table.Columns.Contains("dbID"))
			{
				SetDBID();
				foreach (Enum field in Enum.GetValues(tableInfo.FilterType))
					if (TzField.Get(field).Name == "dbID")
						filter = filter | field;
			}
			List<Enum> columns = OwnColumns(filter).Where(f => !DataRow[f].IsNull).ToList();
			if (columns.Count == 0)
				return TzCommandError.OK;
			SqlBuilder sql = new SqlBuilder();
			sql.Text.Append("UPDATE ").Append(TableName).Append(" SET ");
			sql.Text.Append(string.Join(", ", columns.Select(f => Quote(TzField.Get(f).Name) + " = " + sql.Param(DataRow[f].Value))));
			TzCriteria saved = criteria;
			if (criteria.Count == 0 && tableInfo.PKey != null && insertedKey != null)
			{
				criteria = new TzCriteria();
				criteria.Add(tableInfo.PKey, TzSQLOperator.Equal, insertedKey);
			}
			Where(sql, TableName);
			criteria = saved;
			return Execute(sql, out rows);
		}

		/// <summary>dbUpdate giving the number of rows it changed.</summary>
		public TzCommandError dbUpdate(out int rows)
		{
			int count = 0;
			TzCommandError err = Write(() => Update(out count));
			rows = count;
			return err;
		}

		public TzCommandError dbUpdate(out DataTable dt)
		{
			DataTable table = null;
			TzCommandError err = Write(() =>
			{
				int rows;
				TzCommandError e = Update(out rows);
				return e != TzCommandError.OK ? e : SelectBack(out table, criteria.Count == 0);
			});
			dt = table;
			return err;
		}

		public TzCommandError dbUpdate(out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = dbUpdate(out table);
			dt = ToTzTable(table);
			return err;
		}

		/// <summary>DELETE where Criteria hold (or, without criteria, the row of DataRow's key when it has one).</summary>
		public TzCommandError dbDelete()
		{
			SqlBuilder sql = new SqlBuilder();
			sql.Text.Append("DELETE FROM ").Append(TableName);
			TzCriteria saved = criteria;
			if (criteria.Count == 0 && dataRow != null && tableInfo.PKey != null && dataRow[tableInfo.PKey].Assigned)
			{
				criteria = new TzCriteria();
				criteria.Add(tableInfo.PKey, TzSQLOperator.Equal, dataRow[tableInfo.PKey].Value);
			}
			Where(sql, TableName);
			criteria = saved;
			int rows;
			return Write(() => Execute(sql, out rows));
		}

		#endregion

		#region Identity

		public TzCommandError dbIdentityOn()
		{
			return dbExec("SET IDENTITY_INSERT " + TableName + " ON");
		}

		public TzCommandError dbIdentityOff()
		{
			return dbExec("SET IDENTITY_INSERT " + TableName + " OFF");
		}

		/// <summary>The next key of the table starts again at 1.</summary>
		public TzCommandError dbIdentityReset()
		{
			return dbExec("DBCC CHECKIDENT ('" + tableInfo.TableName.Replace("'", "''") + "', RESEED, 0)");
		}

		#endregion

		#region Hand-written commands

		private TzCommandError dbExec(string text)
		{
			SqlBuilder sql = new SqlBuilder();
			sql.Text.Append(text);
			int rows;
			return Execute(sql, out rows);
		}

		private SqlCommand TakeCommand(string text = null)
		{
			SqlCommand cmd = Command;
			cmd.Connection = dbInfo.SQLConnection;
			cmd.Transaction = Transaction;
			if (text != null)
				cmd.CommandText = text;
			if (CommandTimeout > 0)
				cmd.CommandTimeout = CommandTimeout;
			return cmd;
		}

		/// <summary>
		/// Runs scripts of batches ended by GO lines (TzDataTable.GenerateDataScripts), one command a
		/// batch, up to the first error.
		/// </summary>
		public TzCommandError ExecScripts(string[] scripts)
		{
			return Write(() =>
			{
				TzCommandError err = TzCommandError.OK;
				foreach (string script in scripts)
					foreach (string batch in System.Text.RegularExpressions.Regex.Split(script, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase))
						if (err == TzCommandError.OK && batch.Trim().Length > 0)
							err = dbExec(batch);
				return err;
			});
		}

		/// <summary>Runs CommandText with CommandParameters.</summary>
		public TzCommandError dbExec()
		{
			return Run(TakeCommand(), c => c.ExecuteNonQuery());
		}

		/// <summary>The rows of CommandText with CommandParameters, as table tableName.</summary>
		public TzCommandError dbFill(string tableName, out DataTable dt)
		{
			return dbFill(null, tableName, out dt);
		}

		public TzCommandError dbExecToDataTable(string text, out DataTable dt, string tableName = "Table")
		{
			return dbFill(text, tableName, out dt);
		}

		private TzCommandError dbFill(string text, string tableName, out DataTable dt)
		{
			DataTable result = new DataTable(tableName);
			TzCommandError err = Run(TakeCommand(text), c => new SqlDataAdapter(c).Fill(result));
			dt = result;
			return err;
		}

		public TzCommandError dbExecToDataSet(string text, out DataSet ds)
		{
			DataSet result = new DataSet();
			TzCommandError err = Run(TakeCommand(text), c => new SqlDataAdapter(c).Fill(result));
			ds = result;
			return err;
		}

		#endregion

		#region Work tables of the data views

		public TzCommandError dbCheckTableOnExisting(string tableName, out bool exists)
		{
			SqlBuilder sql = new SqlBuilder();
			sql.Text.Append("SELECT CASE WHEN OBJECT_ID(" + sql.Param(tableName) + ") IS NULL THEN 0 ELSE 1 END");
			object result = null;
			TzCommandError err = Run(CreateCommand(sql.Text.ToString(), sql.Parameters), c => result = c.ExecuteScalar());
			exists = result != null && !(result is DBNull) && Convert.ToInt32(result) == 1;
			return err;
		}

		public TzCommandError dbCheckAndDeleteTable(string tableName)
		{
			bool exists;
			TzCommandError err = dbCheckTableOnExisting(tableName, out exists);
			if (err != TzCommandError.OK || !exists)
				return err;
			return dbExec("DROP TABLE " + Quote(tableName));
		}

		/// <summary>A work table for the rows of the current select, numbered from 1 in rowNumber.</summary>
		public TzCommandError dbCreateTemporary(string tableName)
		{
			List<string> columns = new List<string> { "[rowNumber] int IDENTITY(1,1)" };
			foreach (Enum field in Distinct(SelectColumns))
				columns.Add(Quote(TzField.Get(field).Name) + " " + SqlType(TzField.Get(field).Type));
			return dbExec("CREATE TABLE " + Quote(tableName) + " (" + string.Join(", ", columns) + ")");
		}

		/// <summary>
		/// Fills the work table with the rows of the current select in its order; field names the
		/// column whose condition is applied here (the others come with the select).
		/// </summary>
		public TzCommandError dbInsertIntoTable(string tableName, Enum field, out int rowCount)
		{
			List<Enum> columns = Distinct(SelectColumns).ToList();
			int top = TopValue;
			SqlBuilder select = BuildSelect(false, columns);
			SqlBuilder sql = new SqlBuilder();
			sql.Parameters.AddRange(select.Parameters);
			sql.Text.Append("INSERT INTO ").Append(Quote(tableName)).Append(" (").Append(string.Join(", ", columns.Select(f => Quote(TzField.Get(f).Name)))).Append(") ").Append(select.Text);
			TopValue = top;
			return Execute(sql, out rowCount);
		}

		/// <summary>The rows of a work table numbered from first to last.</summary>
		public TzCommandError dbSelectAll(string tableName, int first, int last, out DataTable dt)
		{
			SqlBuilder sql = new SqlBuilder();
			sql.Text.Append("SELECT * FROM " + Quote(tableName) + " WHERE [rowNumber] BETWEEN " + sql.Param(first) + " AND " + sql.Param(last) + " ORDER BY [rowNumber]");
			return Fill(sql, tableInfo == null ? tableName : tableInfo.TableName, out dt);
		}

		#endregion
	}

	/// <summary>
	/// The text of a failed command and its parameters, for the SQL log.
	/// </summary>
	public static class TzDBMLogger
	{
		public static string CreateCMDLog(SqlCommand cmd)
		{
			if (cmd == null)
				return string.Empty;
			StringBuilder log = new StringBuilder(cmd.CommandText);
			foreach (SqlParameter p in cmd.Parameters)
				log.Append(Environment.NewLine).Append(p.ParameterName).Append(" = ").Append(p.Value is DBNull ? "NULL" : Convert.ToString(p.Value));
			return log.ToString();
		}
	}
}
