/*
 * Imports group-item rows in bulk. Each row's tree-view foreign key is replaced by the value
 * FindID returns for the tree-view table, and the base check runs afterwards.
 */
using IxtaVik;

namespace JalraRex
{
	internal class TzFRGroupItemManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_FR_GroupItem; } }
		#endregion TableEnum
		#endregion Properties

		#region Init
		internal override void Init()
		{
			base.Init();
			bulkInsert = true;
		}
		#endregion Init

		#region OnCheckRow
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			int new_TreeViewID = row[TzFRGroupItemFilter.tz_FKTreeView].IntValue;
			int new_TreeViewIDX = -1;
			// If the lookup fails, the row is rejected at once and never reaches base.OnCheckRow.
			if (parent.FindID(TzTable.tz_FR_TreeView, new_TreeViewID, ref new_TreeViewIDX))
			{
				row[TzFRGroupItemFilter.tz_FKTreeView].Value = new_TreeViewIDX;
			}
			else
			{
				return TzCommandError.tzClient_ImportFRTreeViewParentID;
			}

			return base.OnCheckRow(row);
		}
		#endregion OnCheckRow
	}
}
