using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// One error (or, as TzWarningItem, warning) of an import or a job: the error and the row it
	/// concerns, told as text for the protocol.
	/// </summary>
	public class TzErrorItem
	{
		public TzCommandError Error { get; private set; }
		public bool IsError { get; private set; }
		/// <summary>The row concerned (null for an item read back from a protocol table).</summary>
		public TzDataRow Row { get; private set; }
		public string ErrorMessage { get { return message ?? Error.GetEnumText(); } }
		private readonly string message;
		private readonly string itemInfo;

		public TzErrorItem(TzCommandError error, TzDataRow row) : this(error, row, true)
		{
		}

		public TzErrorItem(TzCommandError error, DataRow row) : this(error, row == null ? null : new TzDataRow(row), true)
		{
		}

		protected TzErrorItem(TzCommandError error, TzDataRow row, bool isError)
		{
			Error = error;
			Row = row;
			IsError = isError;
		}

		internal TzErrorItem(TzCommandError error, string message, string itemInfo, bool isError)
		{
			Error = error;
			this.message = message;
			this.itemInfo = itemInfo;
			IsError = isError;
		}

		/// <summary>The row's table and first set values, e.g. "Account: accountID=12, code=1000".</summary>
		public string ItemInfo
		{
			get
			{
				if (Row == null || Row.Row == null)
					return itemInfo;
				DataRow row = Row.Row;
				List<string> values = new List<string>();
				foreach (DataColumn column in row.Table.Columns)
					if (!row.IsNull(column) && values.Count < 5)
						values.Add(column.ColumnName + "=" + row[column]);
				return Row.TableName + ": " + string.Join(", ", values);
			}
		}
	}

	/// <summary>A warning: the job went on.</summary>
	public class TzWarningItem : TzErrorItem
	{
		public TzWarningItem(TzCommandError error, TzDataRow row) : base(error, row, false)
		{
		}

		public TzWarningItem(TzCommandError error, DataRow row) : base(error, row == null ? null : new TzDataRow(row), false)
		{
		}
	}

	/// <summary>
	/// The errors and warnings of one table's import or job, sent to the client as the table
	/// "ErrorProtocol"; counter counts the rows worked on.
	/// </summary>
	public class TzErrorProtocol : IEnumerable<TzErrorItem>
	{
		public const string TableName = "ErrorProtocol";
		private readonly List<TzErrorItem> items = new List<TzErrorItem>();

		public TzTable Table { get; private set; }
		public int counter;

		public TzErrorProtocol(TzTable table)
		{
			Table = table;
		}

		public int Count { get { return items.Count; } }

		public void Add(TzErrorItem item)
		{
			items.Add(item);
		}

		public void Clear()
		{
			items.Clear();
			counter = 0;
		}

		public DataTable ToDataTable()
		{
			DataTable dt = new DataTable(TableName);
			dt.Columns.Add("table", typeof(string));
			dt.Columns.Add("error", typeof(int));
			dt.Columns.Add("isError", typeof(bool));
			dt.Columns.Add("errorMessage", typeof(string));
			dt.Columns.Add("itemInfo", typeof(string));
			foreach (TzErrorItem item in items)
				dt.Rows.Add(Table.ToString(), (int)item.Error, item.IsError, item.ErrorMessage, item.ItemInfo);
			return dt;
		}

		/// <summary>The items of a protocol table (ToDataTable's form), in place of the present ones.</summary>
		public void RefreshFromTable(DataTable dt)
		{
			items.Clear();
			foreach (DataRow row in dt.Rows)
				items.Add(new TzErrorItem((TzCommandError)Convert.ToInt32(row["error"]), Convert.ToString(row["errorMessage"]), Convert.ToString(row["itemInfo"]), Convert.ToBoolean(row["isError"])));
		}

		public IEnumerator<TzErrorItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
