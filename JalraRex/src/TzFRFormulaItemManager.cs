/*
 * Imports formula-item rows in bulk. Before the base check runs on each row, it rewrites the row's
 * tree-view foreign key to the value that FindID returns for the tree-view table.
 */
using IxtaVik;

namespace JalraRex
{
	internal class TzFRFormulaItemManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_FR_FormulaItem; } }
		#endregion TableEnum
		#endregion Properties

		#region Init
		internal override void Init()
		{
			base.Init();
			// Assigned after base.Init(), so it stays true whatever the base initialisation sets.
			bulkInsert = true;
		}
		#endregion Init

		#region OnCheckRow
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			int new_TreeViewID = row[TzFRFormulaItemFilter.tz_FKTreeView].IntValue;
			int new_TreeViewIDX = -1;
			// When FindID reports no match, the row is rejected with the import error and the base
			// check is skipped.
			if (parent.FindID(TzTable.tz_FR_TreeView, new_TreeViewID, ref new_TreeViewIDX))
			{
				row[TzFRFormulaItemFilter.tz_FKTreeView].Value = new_TreeViewIDX;
			}
			else
			{
				return TzCommandError.tzClient_ImportFRFormulaItemTreeViewID;
			}

			return base.OnCheckRow(row);
		}
		#endregion OnCheckRow
	}
}
