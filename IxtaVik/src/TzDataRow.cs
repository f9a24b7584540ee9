using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxtaVik
{
	/// <summary>
	/// One column value of a TzDataRow, typed by the field's metadata. A missing or NULL value reads
	/// as the field's default; assigning null stores NULL.
	/// </summary>
	public class TzDataCell
	{
		private readonly TzDataRow row;
		private readonly TzField info;

		internal TzDataCell(TzDataRow row, Enum field, string name)
		{
			this.row = row;
			Enum = field;
			info = field == null ? null : TzField.Get(field);
			Name = info == null ? name : info.Name;
		}

		/// <summary>The filter member of the cell (null for a column no field names).</summary>
		public Enum Enum { get; private set; }
		public string Name { get; private set; }
		public Type Type { get { return info != null ? info.Type : row.Row.Table.Columns.Contains(Name) ? row.Row.Table.Columns[Name].DataType : typeof(object); } }
		public TzFieldType FieldType { get { return info == null ? default(TzFieldType) : info.FieldType; } }
		public int minSymbols { get { return info == null ? 0 : info.minSymbols; } }
		public int maxSymbols { get { return info == null ? 0 : info.maxSymbols; } }
		public object DefaultValue { get { return info == null ? DBNull.Value : info.DefaultValue; } }

		public bool IsNull
		{
			get { return !row.Row.Table.Columns.Contains(Name) || row.Row.IsNull(Name); }
		}

		/// <summary>A value is set (not NULL).</summary>
		public bool Assigned { get { return !IsNull; } }

		/// <summary>The value is NULL or the field's default.</summary>
		public bool IsDefValue { get { return IsNull || Equals(row.Row[Name], DefaultValue); } }

		/// <summary>The stored value, or the default when NULL (DBNull when there is none).</summary>
		public object Value
		{
			get { return IsNull ? DefaultValue : row.Row[Name]; }
			set
			{
				if (!row.Row.Table.Columns.Contains(Name))
					row.Row.Table.Columns.Add(Name, info != null ? info.Type : value == null || value is DBNull ? typeof(object) : value.GetType());
				DataColumn column = row.Row.Table.Columns[Name];
				if (value == null || value is DBNull)
					row.Row[Name] = DBNull.Value;
				else if (column.DataType.IsInstanceOfType(value))
					row.Row[Name] = value;
				else if (column.DataType == typeof(Guid))
					row.Row[Name] = value is Guid ? value : new Guid(value.ToString());
				else if (column.DataType.IsEnum || value is Enum)
					row.Row[Name] = Convert.ChangeType(value, column.DataType.IsEnum ? Enum.GetUnderlyingType(column.DataType) : column.DataType);
				else if (column.DataType == typeof(string) && value is byte[])
					row.Row[Name] = Convert.ToBase64String((byte[])value);
				else if (column.DataType == typeof(string) && !(value is IConvertible))
					row.Row[Name] = value.ToString();
				else
					row.Row[Name] = Convert.ChangeType(value, column.DataType);
			}
		}

		private object Raw { get { object v = Value; return v is DBNull ? null : v; } }

		public int IntValue { get { return Raw == null ? 0 : Convert.ToInt32(Raw); } }
		public decimal DecimalValue { get { return Raw == null ? 0m : Convert.ToDecimal(Raw); } }
		public bool BooleanValue { get { return Raw != null && Convert.ToBoolean(Raw); } }
		public bool BoolValue { get { return BooleanValue; } }
		public DateTime DateTimeValue { get { return Raw == null ? DateTime.MinValue : Convert.ToDateTime(Raw); } }
		public DateTime DateValue { get { return DateTimeValue; } }
		public Guid GuidValue { get { return Raw == null ? Guid.Empty : Raw is Guid ? (Guid)Raw : new Guid(Raw.ToString()); } }
		/// <summary>The cell's bytes; a text cell holds them as base64 (as the master database's rows keep a salt or config).</summary>
		public byte[] BytesValue { get { return Raw as byte[] ?? (Raw is string ? FromBase64((string)Raw) : null); } }

		private static byte[] FromBase64(string text)
		{
			try
			{
				return Convert.FromBase64String(text);
			}
			catch (FormatException)
			{
				return null;
			}
		}
		public string StringValue { get { return Raw == null ? string.Empty : Convert.ToString(Raw); } }
		public string StrValue { get { return StringValue; } }
		public string StringTrimValue { get { return StringValue.Trim(); } }

		public override string ToString()
		{
			return StringValue;
		}

		public static explicit operator int(TzDataCell cell)
		{
			return cell.IntValue;
		}
	}

	/// <summary>
	/// A row of a table of the data model, its cells found by the filter enum members
	/// (dr[TzClientFilter.name]). It keeps a DataRow of a DataTable named after the table.
	/// </summary>
	public class TzDataRow
	{
		private DataRow m_row;
		private TzTableInfo m_tableInfo;

		public object Tag { get; set; }

		/// <summary>A new row of the table the class is marked with ([TzTableName]).</summary>
		public TzDataRow()
		{
			TzTableNameAttribute table = (TzTableNameAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TzTableNameAttribute));
			if (table != null)
				Init(table.Table);
			else
				m_row = new DataTable().NewRow();
		}

		/// <summary>A new row of a table, with all its columns at their defaults.</summary>
		public TzDataRow(TzTable table)
		{
			Init(table);
		}

		/// <summary>A new row of a table given as Enum (a TzTable member).</summary>
		public TzDataRow(Enum table) : this((TzTable)table)
		{
		}

		/// <summary>The row of a DataTable (its table found by the DataTable's name).</summary>
		public TzDataRow(DataRow row) : this(row, false)
		{
		}

		/// <summary>copy: work on a copy of the row instead of the row itself.</summary>
		public TzDataRow(DataRow row, bool copy)
		{
			if (copy)
			{
				DataTable table = row.Table.Clone();
				table.ImportRow(row);
				row = table.Rows[0];
			}
			m_row = row;
			m_tableInfo = TzTableProvider.Instance.Find(row.Table.TableName);
		}

		public TzDataRow(DataRowView view) : this(view.Row)
		{
		}

		/// <summary>
		/// shared: work on the other row's DataRow itself, else on a copy of it (as the callers take
		/// it: a copy, clone or snapshot of a row they go on changing).
		/// </summary>
		public TzDataRow(TzDataRow row, bool shared) : this(row.Row, !shared)
		{
		}

		private void Init(TzTable table)
		{
			m_tableInfo = TzTableProvider.Instance[table];
			DataTable dt = CreateTableSchema(m_tableInfo, null);
			m_row = dt.NewRow();
			// A column that two fields name (own and foreign, of other types) takes the default of
			// the field it was made for.
			foreach (TzField field in m_tableInfo.Fields)
				if (dt.Columns[field.Name].DataType == field.Type)
					m_row[field.Name] = field.DefaultValue;
			dt.Rows.Add(m_row);
		}

		public DataRow Row { get { return m_row; } }

		/// <summary>The row stands for another DataRow (a copy of its own) from now on.</summary>
		internal void Attach(DataRow row)
		{
			m_row = row;
		}

		public static implicit operator DataRow(TzDataRow row)
		{
			return row == null ? null : row.m_row;
		}

		public static explicit operator TzDataRow(DataRow row)
		{
			return row == null ? null : new TzDataRow(row);
		}
		public TzTableInfo TableInfo { get { return m_tableInfo; } }
		public TzTable TableEnum { get { return m_tableInfo == null ? default(TzTable) : m_tableInfo.Table; } }
		public string TableName { get { return m_tableInfo == null ? m_row.Table.TableName : m_tableInfo.TableName; } }

		public TzDataCell this[Enum field]
		{
			get { return new TzDataCell(this, field, null); }
		}

		public TzDataCell this[string column]
		{
			get
			{
				Enum field;
				return m_tableInfo != null && m_tableInfo.AllStringEnum.TryGetValue(column, out field)
					? new TzDataCell(this, field, null) : new TzDataCell(this, null, column);
			}
		}

		public IEnumerable<TzDataCell> Cells
		{
			get
			{
				foreach (DataColumn column in m_row.Table.Columns)
					yield return this[column.ColumnName];
			}
		}

		public Enum PKeyEnum { get { return m_tableInfo == null ? null : m_tableInfo.PKey; } }

		public TzDataCell PKey
		{
			get { return PKeyEnum != null ? this[PKeyEnum] : this[m_row.Table.Columns[0].ColumnName]; }
		}

		public bool IsInt { get { Type t = PKey.Type; return t == typeof(int) || t == typeof(long) || t == typeof(short); } }
		public bool IsGuid { get { return PKey.Type == typeof(Guid); } }
		/// <summary>The row is not stored yet (no key).</summary>
		public bool IsNew { get { return IsGuid ? Guid == Guid.Empty : ID <= 0; } }

		public int ID
		{
			get { return PKey.IntValue; }
			set { PKey.Value = value; }
		}

		/// <summary>The row's Guid key; a numbered row's is its number's (GetPartyInvoices tells postings apart by it).</summary>
		public Guid Guid
		{
			get { return IsInt ? new Guid(ID, 0, 0, new byte[8]) : PKey.GuidValue; }
			set { PKey.Value = value; }
		}

		public void Delete()
		{
			m_row.Delete();
		}

		/// <summary>The rows' own order: by their key.</summary>
		public int CompareTo(TzDataRow other)
		{
			if (other == null)
				return 1;
			return IsGuid ? Guid.CompareTo(other.Guid) : ID.CompareTo(other.ID);
		}

		/// <summary>Sets every column back to its default, for reusing the row.</summary>
		public virtual void Reset()
		{
			foreach (DataColumn column in m_row.Table.Columns)
			{
				TzField field = m_tableInfo == null ? null : m_tableInfo.Fields.FirstOrDefault(f => f.Name == column.ColumnName);
				m_row[column] = field == null || field.DefaultValue == null ? DBNull.Value : field.DefaultValue;
			}
		}

		/// <summary>
		/// Takes the values of the columns the source has (those of the filter only, when given).
		/// </summary>
		public void Import(DataRow source, TzFilter filter = null)
		{
			foreach (DataColumn column in source.Table.Columns)
			{
				TzDataCell cell = this[column.ColumnName];
				if (filter == null || filter.Count == 0 || (cell.Enum != null && filter.Contains(cell.Enum)))
					cell.Value = source[column];
			}
		}

		public void Import(TzDataRow source, TzFilter filter = null)
		{
			Import(source.m_row, filter);
		}

		public void CopyTo(TzDataRow target)
		{
			target.Import(m_row);
		}

		/// <summary>
		/// Copies the values into a DataRow (its columns only); withNulls also copies NULLs.
		/// </summary>
		public void CopyToDataRow(DataRow target, bool withNulls)
		{
			foreach (DataColumn column in target.Table.Columns)
			{
				if (!m_row.Table.Columns.Contains(column.ColumnName))
					continue;
				object value = m_row[column.ColumnName];
				if (withNulls || !(value is DBNull))
					target[column] = value;
			}
		}

		public object Clone()
		{
			TzDataRow clone = (TzDataRow)MemberwiseClone();
			DataTable table = m_row.Table.Clone();
			table.ImportRow(m_row);
			clone.m_row = table.Rows[0];
			return clone;
		}

		private static DataTable CreateTableSchema(TzTableInfo info, TzFilter filter)
		{
			DataTable table = new DataTable(info.TableName);
			foreach (TzField field in info.Fields)
				if ((filter == null || filter.Count == 0 || filter.Contains(field.Field)) && !table.Columns.Contains(field.Name))
					table.Columns.Add(field.Name, field.Type);
			return table;
		}

		/// <summary>An empty table with the columns of the filter (all of the table's own fields without one).</summary>
		public DataTable CreateTableSchema(TzFilter filter = null)
		{
			if (filter == null || filter.Count == 0)
				filter = new TzFilter(m_tableInfo.FilterType).All;
			return CreateTableSchema(m_tableInfo, filter);
		}

		/// <summary>An empty table with every column of the table and its foreign filter.</summary>
		public DataTable CreateFullTableSchema()
		{
			return CreateTableSchema(m_tableInfo, null);
		}

		/// <summary>Adds the row's values to a table (the table's columns only); the added row.</summary>
		public DataRow ExportToDataRow(DataTable table)
		{
			DataRow target = table.NewRow();
			CopyToDataRow(target, true);
			table.Rows.Add(target);
			return target;
		}

		/// <summary>Adds the values of the filter's fields to a table (the others stay at the table's defaults).</summary>
		public DataRow ExportToDataRow(DataTable table, TzFilter filter)
		{
			DataRow target = table.NewRow();
			foreach (Enum field in filter)
			{
				TzDataCell cell = this[field];
				if (table.Columns.Contains(cell.Name) && m_row.Table.Columns.Contains(cell.Name))
					target[cell.Name] = m_row[cell.Name];
			}
			table.Rows.Add(target);
			return target;
		}

		public void ExportToDataRow(DataRow target)
		{
			CopyToDataRow(target, true);
		}

		/// <summary>The row in a new table with the filter's columns (all columns without one).</summary>
		public DataTable ExportToDataTable(TzFilter filter = null)
		{
			DataTable table;
			if (filter == null || filter.Count == 0)
				table = m_row.Table.Clone();
			else
			{
				table = new DataTable(TableName);
				foreach (Enum field in filter)
				{
					TzDataCell cell = this[field];
					if (!table.Columns.Contains(cell.Name))
						table.Columns.Add(cell.Name, cell.Type);
				}
			}
			ExportToDataRow(table);
			return table;
		}

		/// <summary>
		/// The rows of a table that are the same record as this row: equal in every column marked
		/// [TzCoincedenceField] (texts trimmed, ignoring case), in table order; null when the table
		/// has no such column.
		/// </summary>
		public List<DataRow> FindCoincedenceRows(DataTable table)
		{
			List<string> columns = m_tableInfo == null ? new List<string>() : m_tableInfo.CoincedenceFields
				.Where(f => table.Columns.Contains(f.Name))
				.Select(f => f.Name).Distinct().ToList();
			if (columns.Count == 0)
				return null;
			return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted &&
				columns.All(c => SameValue(r[c], m_row.Table.Columns.Contains(c) ? m_row[c] : DBNull.Value))).ToList();
		}

		private static bool SameValue(object a, object b)
		{
			if (a is string && b is string)
				return string.Equals(((string)a).Trim(), ((string)b).Trim(), StringComparison.OrdinalIgnoreCase);
			return Equals(a, b);
		}

		/// <summary>
		/// The rows of the database (the key first, then all columns of the table) that are the same
		/// record as this row: equal in every field marked [TzCoincedenceField]. Empty when the table
		/// has no such field.
		/// </summary>
		public TzCommandError CheckCoincedence(TzDBManager dbm, out DataTable dt)
		{
			dt = null;
			List<Enum> fields = m_tableInfo == null ? new List<Enum>() : m_tableInfo.CoincedenceFields.Select(f => f.Field).ToList();
			if (fields.Count == 0)
			{
				dt = CreateTableSchema();
				return TzCommandError.OK;
			}
			dbm.Table = TableEnum;
			dbm.SelFlt = dbm.SelFlt.All;
			foreach (Enum field in fields)
				dbm.Criteria.Add(field, TzSQLOperator.Equal, this[field].Value, true);
			return dbm.dbSelect(out dt);
		}

		public TzCommandError CheckCoincedence(TzDBManager dbm, out TzDataTable dt)
		{
			DataTable table;
			TzCommandError err = CheckCoincedence(dbm, out table);
			dt = table == null ? null : new TzDataTable(table);
			return err;
		}

		/// <summary>The row has a column of that name.</summary>
		public bool Contains(string column)
		{
			return m_row.Table.Columns.Contains(column);
		}

		/// <summary>The row in a new table with every column of its table (own and foreign fields).</summary>
		public DataTable ExportToFullDataTable()
		{
			DataTable table = CreateFullTableSchema();
			ExportToDataRow(table);
			return table;
		}

		public DataTable ExportPrimaryToDataTable()
		{
			return ExportToDataTable(TzFilter.EmptyFilter | PKeyEnum);
		}
	}

	public static class TzDataRowListExtensions
	{
		/// <summary>Adds the rows to the list.</summary>
		public static void AddRows(this List<TzDataRow> list, IEnumerable<TzDataRow> rows)
		{
			list.AddRange(rows);
		}
	}
}
