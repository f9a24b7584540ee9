/*
 * Imports tree rows in bulk. After import it loads all of the current client's trees ordered by
 * Number and sets each loaded row's Number to its position, then runs the base post-import.
 */
using IxtaVik;

namespace JalraRex
{
	internal class TzFRTreeManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_FR_Tree; } }
		#endregion TableEnum
		#endregion Properties

		#region Init
		internal override void Init()
		{
			base.Init();
			bulkInsert = true;
		}
		#endregion Init

		#region PostImport
		internal override TzCommandError PostImport()
		{
			TzCommandError error = TzCommandError.tzOk;

			#region select all from targetdb
			TzDataTable dt_Template1 = null;
			dbm.Table = TzTable.tz_FR_Tree;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzFRTreeFilter.tz_ClientFID, TzSQLOperator.isEqual, parent.clientID);
			dbm.Order.Add(TzFRTreeFilter.tz_Number);
			// A select error returns before any renumbering.
			error = dbm.dbSelect(out dt_Template1);
			if (error != TzCommandError.tzOk) return error;
			// For example, loaded Numbers 4, 7 and 9 become 0, 1 and 2.
			for (int i = 0; i < dt_Template1.Rows.Count; i++)
			{
				dt_Template1.Rows[i][TzFRTreeFilter.tz_Number].Value = i;
			}
			#endregion select all from targetdb
			#region tree builder
			TzDBTree treeBuilder = new TzDBTree(new TzFRTreeViewDataRow());
			#endregion tree builder

			return base.PostImport();
		}
		#endregion PostImport
	}
}
