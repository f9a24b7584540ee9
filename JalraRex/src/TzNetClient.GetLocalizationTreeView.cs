/*
 * Loads every LocTreeItem row ordered by RangeMinID, StringID, RangeMaxID descending and then ID,
 * and returns it as one output table.
 */
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllGetLocalizationTreeView()
		{
			TzDBManager dbManager = new TzDBManager(this);
            dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.All;
			dbManager.Order.Add(TzLocTreeItemFilter.RangeMinID);
			dbManager.Order.Add(TzLocTreeItemFilter.StringID);
			// Descending order puts the wider range first on ties, e.g. 1–1000 before 1–500.
			dbManager.Order.Add(TzLocTreeItemFilter.RangeMaxID, SortOrder.Descending);
			dbManager.Order.Add(TzLocTreeItemFilter.ID);
			DataTable dt = null;
			TzCommandError bll_error = (TzCommandError)dbManager.dbSelect(out dt);
			if (bll_error != TzCommandError.NoError) return bll_error;
			AddOutTable(dt);
			return bll_error;
		}

    }

}
