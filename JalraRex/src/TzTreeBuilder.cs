using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The chart of accounts tree of a report as a flat list: the rows in tree order
	/// (CoaTreeBuilder), each with its depth in "level" (1 for the top: the reports name the groups'
	/// columns groupLevel1 on), and every group (type 2) closed by a
	/// second copy of its row after the last row below it, so a group's total can be summed
	/// between its opening and its closing row.
	/// </summary>
	internal static class TzTreeBuilder
	{
		internal static DataTable Sort(DataTable dt)
		{
			bool isExistErrors;
			TzDataTable sorted = CoaTreeBuilder.Sort(dt, null, out isExistErrors);
			DataTable result = dt.Clone();
			Stack<DataRow> openGroups = new Stack<DataRow>();
			foreach (TzDataRow row in sorted.Rows)
			{
				int parent = row[TzCOATreeViewFilter.CoaParent].IntValue;
				while (openGroups.Count > 0 && (int)openGroups.Peek()["coaTreeViewID"] != parent)
					result.ImportRow(openGroups.Pop());
				result.ImportRow(row.Row);
				DataRow added = result.Rows[result.Rows.Count - 1];
				added["level"] = openGroups.Count + 1;
				// type 2 is a group, as the reports read it
				if (System.Convert.ToInt32(added["type"]) == 2)
					openGroups.Push(added);
			}
			while (openGroups.Count > 0)
				result.ImportRow(openGroups.Pop());
			return result;
		}
	}
}
