using System.Collections.Generic;
using IxtaVik;

namespace ATM
{
	/// <summary>
	/// Bookkeeping of one table during a parse or export: its columns, the columns left out of the
	/// saved result, the rows taken (each ID once) and the errors logged.
	/// </summary>
	public class TableParseInfo
	{
		public readonly TzTable Table;
		public readonly TzFilter Filter;
		public readonly TzFilter RemoveColumnFilter;
		public readonly string TableName;
		public int RowCount;
		public readonly List<string> Errors = new List<string>();
		private readonly HashSet<int> ids = new HashSet<int>();

		public TableParseInfo(TzTable table, TzFilter filter, TzFilter removeColumnFilter, string tableName, int rowCount)
		{
			Table = table;
			Filter = filter;
			RemoveColumnFilter = removeColumnFilter;
			TableName = tableName;
			RowCount = rowCount;
		}

		/// <summary>
		/// Takes a row whose ID was not taken before; a repeated one is logged and refused.
		/// </summary>
		public bool AddRow(TzDataRow row)
		{
			if (!ids.Add(row.ID))
			{
				AddError(string.Format("{0}: row {1} appears twice", TableName, row.ID));
				return false;
			}
			RowCount++;
			return true;
		}

		public void AddError(string message)
		{
			Errors.Add(message);
		}
	}
}
