using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IxtaVik
{
	/// <summary>
	/// The rows of a table of the data model as TzDataRow objects, kept in a DataTable named after
	/// the table.
	/// </summary>
	public class TzDataTable
	{
		private readonly DataTable m_table;
		private readonly TzDataRowList m_rows = new TzDataRowList();
		private readonly Dictionary<TzDataRow, DataRow> m_imported = new Dictionary<TzDataRow, DataRow>();
		private TzTableInfo m_tableInfo;

		/// <summary>An empty table with all its columns.</summary>
		public TzDataTable(TzTable table)
		{
			m_tableInfo = TzTableProvider.Instance[table];
			m_table = new TzDataRow(table).CreateFullTableSchema();
		}

		/// <summary>An empty table (table: a TzTable member given as Enum).</summary>
		public TzDataTable(Enum table) : this((TzTable)table)
		{
		}

		public TzDataTable(Enum table, DataSet ds) : this((TzTable)table, ds)
		{
		}

		/// <summary>The table's rows in a DataSet (an empty table when the DataSet has none).</summary>
		public TzDataTable(TzTable table, DataSet ds) : this(table, ds == null ? null : ds.Tables[TzTableProvider.Instance.GetTableName(table)])
		{
		}

		/// <summary>The rows of a DataTable of the table (an empty table for null).</summary>
		public TzDataTable(TzTable table, DataTable dt)
		{
			m_tableInfo = TzTableProvider.Instance[table];
			m_table = dt ?? new TzDataRow(table).CreateFullTableSchema();
			AddRows();
		}

		/// <summary>
		/// The rows of a DataTable, copied into a new table without the old one's primary key: the
		/// table can be cleared and refilled from them, and their keys set anew.
		/// </summary>
		public TzDataTable(DataTable table)
		{
			m_table = table.Copy();
			m_table.PrimaryKey = null;
			m_tableInfo = TzTableProvider.Instance.Find(table.TableName);
			AddRows();
		}

		private void AddRows()
		{
			foreach (DataRow row in m_table.Rows)
				if (row.RowState != DataRowState.Deleted)
					m_rows.Add(new TzDataRow(row));
		}

		/// <summary>A table of rows (copied; named tableName, else after the rows' table).</summary>
		public static TzDataTable FromList(IList<TzDataRow> rows, string tableName = null)
		{
			DataTable table = rows.Count > 0 ? rows[0].Row.Table.Clone() : new DataTable();
			if (!string.IsNullOrEmpty(tableName))
				table.TableName = tableName;
			foreach (TzDataRow row in rows)
				table.ImportRow(row.Row);
			return new TzDataTable(table);
		}

		public TzDataRowList Rows { get { return m_rows; } }

		/// <summary>The DataTable that holds the rows.</summary>
		public static implicit operator DataTable(TzDataTable table)
		{
			return table == null ? null : table.Synced;
		}

		/// <summary>
		/// The DataTable with the rows of Rows, in their order: a new row of this table (NewRow) joins
		/// it, a row of another table is imported once (its missing columns added) and its values are
		/// taken again at each use; a row taken out of Rows leaves it (one marked deleted stays). The
		/// rows keep their state (Unchanged, Modified, Added, Deleted).
		/// </summary>
		private DataTable Synced
		{
			get
			{
				List<DataRow> rows = new List<DataRow>();
				foreach (TzDataRow row in m_rows)
				{
					if (row.Row.Table == m_table && row.Row.RowState == DataRowState.Detached)
						m_table.Rows.Add(row.Row);
					DataRow imported;
					if (row.Row.Table == m_table || row.Row.RowState == DataRowState.Deleted)
					{
						if (row.Row.Table == m_table)
							rows.Add(row.Row);
						else if (m_imported.TryGetValue(row, out imported))
							rows.Add(imported);
						continue;
					}
					foreach (DataColumn column in row.Row.Table.Columns)
						if (!m_table.Columns.Contains(column.ColumnName))
							m_table.Columns.Add(column.ColumnName, column.DataType);
					if (!m_imported.TryGetValue(row, out imported))
					{
						imported = m_table.NewRow();
						m_table.Rows.Add(imported);
						m_imported.Add(row, imported);
					}
					foreach (DataColumn column in row.Row.Table.Columns)
						imported[column.ColumnName] = row.Row[column];
					rows.Add(imported);
				}
				HashSet<TzDataRow> listed = new HashSet<TzDataRow>(m_rows);
				foreach (TzDataRow row in m_imported.Keys.Where(r => !listed.Contains(r)).ToList())
					m_imported.Remove(row);
				rows = rows.Distinct().ToList();
				HashSet<DataRow> kept = new HashSet<DataRow>(rows);
				List<DataRow> current = m_table.Rows.Cast<DataRow>().ToList();
				foreach (DataRow row in current.Where(r => !kept.Contains(r) && r.RowState != DataRowState.Deleted))
					Detach(row, row.ItemArray);
				current = current.Where(kept.Contains).ToList();
				int same = 0;
				while (same < rows.Count && current[same] == rows[same])
					same++;
				foreach (DataRow row in rows.Skip(same))
					MoveToEnd(row);
				return m_table;
			}
		}

		/// <summary>Puts a row of the table at its end, with its state and its original and current values.</summary>
		private void MoveToEnd(DataRow row)
		{
			DataRowState state = row.RowState;
			object[] original = row.HasVersion(DataRowVersion.Original) ? m_table.Columns.Cast<DataColumn>().Select(c => row[c, DataRowVersion.Original]).ToArray() : null;
			object[] current = row.HasVersion(DataRowVersion.Current) ? row.ItemArray : null;
			Detach(row, original ?? current);
			m_table.Rows.Add(row);
			if (original == null)
				return;
			row.AcceptChanges();
			if (state == DataRowState.Deleted)
				row.Delete();
			else if (state == DataRowState.Modified)
				row.ItemArray = current;
		}

		/// <summary>Takes a row out of the table, holding values as a new row does (Rows.Add adds it again).</summary>
		private void Detach(DataRow row, object[] values)
		{
			m_table.Rows.Remove(row);
			row.BeginEdit();
			row.ItemArray = values;
		}

		public IEnumerator<TzDataRow> GetEnumerator()
		{
			return m_rows.GetEnumerator();
		}
		public DataColumnCollection Columns { get { return m_table.Columns; } }
		public TzTableInfo TableInfo { get { return m_tableInfo; } }
		public TzTable Table { get { return m_tableInfo == null ? default(TzTable) : m_tableInfo.Table; } }
		public string TableName { get { return m_table.TableName; } }

		/// <summary>A new row with the table's columns at their defaults, not yet added (Rows.Add adds it).</summary>
		public TzDataRow NewRow()
		{
			DataRow row = m_table.NewRow();
			TzDataRow result = new TzDataRow(row);
			if (m_tableInfo != null)
				foreach (TzField field in m_tableInfo.Fields)
					if (m_table.Columns.Contains(field.Name) && m_table.Columns[field.Name].DataType == field.Type)
						row[field.Name] = field.DefaultValue;
			return result;
		}

		public void Add(TzDataRow row)
		{
			m_table.ImportRow(row.Row);
			m_rows.Add(new TzDataRow(m_table.Rows[m_table.Rows.Count - 1]));
		}

		public void Clear()
		{
			m_rows.Clear();
			m_imported.Clear();
			m_table.Clear();
		}

		/// <summary>The rows that match a DataTable filter expression.</summary>
		public DataRow[] Select(string filterExpression)
		{
			return Synced.Select(filterExpression);
		}

		/// <summary>The values of one column, in row order.</summary>
		public List<object> GetValuesList(Enum field)
		{
			return m_rows.Select(r => r[field].Value).ToList();
		}

		/// <summary>The rows as a new DataTable with the filter's columns (all without one).</summary>
		public DataTable Export(TzFilter filter = null)
		{
			DataTable table = Synced;
			if (filter == null || filter.Count == 0)
				return table.Copy();
			DataTable result = new DataTable(table.TableName);
			List<string> names = new List<string>();
			foreach (Enum field in filter)
			{
				string name = TzField.Get(field).Name;
				// A field no row has set is a column of its type without values.
				if (!names.Contains(name))
				{
					names.Add(name);
					result.Columns.Add(name, table.Columns.Contains(name) ? table.Columns[name].DataType : TzField.Get(field).Type);
				}
			}
			foreach (DataRow row in table.Rows)
				if (row.RowState != DataRowState.Deleted)
					result.Rows.Add(names.Select(n => row.Table.Columns.Contains(n) ? row[n] : DBNull.Value).ToArray());
			return result;
		}

		/// <summary>The key column of the rows.</summary>
		public DataTable ExportPrimary(TzFilter filter)
		{
			return Export(m_tableInfo == null ? filter : m_tableInfo.FilterPrimary | filter);
		}

		/// <summary>
		/// INSERT statements for the rows, bulkInsertLimit rows per statement (each batch ended by
		/// GO); identity wraps them in SET IDENTITY_INSERT. Appended to sql when given.
		/// </summary>
		public string[] GenerateDataScripts(StringBuilder sql, bool identity, int bulkInsertLimit)
		{
			List<string> batches = new List<string>();
			List<DataColumn> columns = Synced.Columns.Cast<DataColumn>().ToList();
			string header = string.Format("INSERT [dbo].[{0}]({1}) VALUES", TableName, string.Join(", ", columns.Select(c => "[" + c.ColumnName + "]")));
			List<DataRow> rows = m_table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
			for (int i = 0; i < rows.Count; i += Math.Max(1, bulkInsertLimit))
			{
				StringBuilder batch = new StringBuilder();
				if (identity)
					batch.AppendLine(string.Format("SET IDENTITY_INSERT [dbo].[{0}] ON", TableName));
				batch.AppendLine(header);
				batch.AppendLine(string.Join("," + Environment.NewLine, rows.Skip(i).Take(Math.Max(1, bulkInsertLimit)).Select(r => "(" + string.Join(", ", columns.Select(c => SqlLiteral(r[c]))) + ")")));
				if (identity)
					batch.AppendLine(string.Format("SET IDENTITY_INSERT [dbo].[{0}] OFF", TableName));
				batch.AppendLine("GO");
				batches.Add(batch.ToString());
				if (sql != null)
					sql.Append(batch);
			}
			return batches.ToArray();
		}

		private static string SqlLiteral(object value)
		{
			if (value == null || value is DBNull)
				return "NULL";
			if (value is string)
				return "N'" + TzIxtaVikHelper.SQLString((string)value) + "'";
			if (value is DateTime)
				return "CAST(N'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "' AS DateTime)";
			if (value is Guid)
				return "'" + value + "'";
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is byte[])
				return "0x" + BitConverter.ToString((byte[])value).Replace("-", string.Empty);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Puts a copy of the table into a DataSet, replacing a table of the same name.</summary>
		public void ExportToDataSet(DataSet ds)
		{
			if (ds.Tables.Contains(m_table.TableName))
				ds.Tables.Remove(m_table.TableName);
			ds.Tables.Add(Synced.Copy());
		}

		/// <summary>Adds the rows to the DataSet's table of the same name (created when missing).</summary>
		public void AppendToDataSet(DataSet ds)
		{
			if (!ds.Tables.Contains(m_table.TableName))
				ExportToDataSet(ds);
			else
				ds.Tables[m_table.TableName].Merge(Synced, false, MissingSchemaAction.Add);
		}
	}

	/// <summary>
	/// The rows of a TzDataTable. A row of another DataTable added to them (Rows.Add) stands for that row; when
	/// that table is cleared (an import's table refilled from its rows), the row keeps its values in a copy.
	/// </summary>
	public class TzDataRowList : List<TzDataRow>
	{
		private readonly HashSet<DataTable> watched = new HashSet<DataTable>();

		public new void Add(TzDataRow row)
		{
			base.Add(row);
			DataTable source = row.Row.Table;
			if (source != null && row.Row.RowState != DataRowState.Detached && watched.Add(source))
				source.TableClearing += (sender, e) => Keep(source);
		}

		private void Keep(DataTable source)
		{
			DataTable copy = source.Clone();
			foreach (TzDataRow row in this.Where(r => r.Row.Table == source && r.Row.RowState != DataRowState.Detached && r.Row.RowState != DataRowState.Deleted))
			{
				copy.ImportRow(row.Row);
				row.Attach(copy.Rows[copy.Rows.Count - 1]);
			}
		}
	}
}
