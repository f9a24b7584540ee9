/*
 * Maps a string ID from the "Find" input table to a tree node. It first looks for a tree item
 * whose StringID equals the ID; if one exists, that item's ID is returned with isItem true.
 * Otherwise it selects the tree items whose RangeMinID..RangeMaxID span contains the ID, sorted by
 * Depth ascending, and takes the first one. The answer is a one-row "LocTreeItem" table in ds_out
 * with treeItemFID and isItem.
 */
using System.Data;
using IxtaVik;
using System.Windows.Forms;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllFindLocalization()
		{
            TzCommandError bll_error = TzCommandError.NoError;
            // The unboxing cast needs a boxed int in the cell; DBNull or another numeric type
            // throws InvalidCastException.
            int searchedLocID = (int)ds_in.Tables["Find"].Rows[0]["stringID"];
            DataRow row = null;

            // Stays -1 when neither query finds a row, so the client then gets treeItemFID -1 and
            // isItem false.
            int parentID = -1;
            bool selfOwned = false;

            TzDBManager dbManager = new TzDBManager(this);
            TzDataTable dtLocTreeItem = null;
            dbManager.Table = TzTable.LocTreeItem;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocTreeItemFilter.ID;
            dbManager.Criteria.Add(TzLocTreeItemFilter.StringID, TzSQLOperator.EqualTo, searchedLocID);
            bll_error = (TzCommandError)dbManager.dbSelect(out dtLocTreeItem);
            if (bll_error != TzCommandError.NoError) return bll_error;

            if (dtLocTreeItem.Rows.Count > 0)
            {
                selfOwned = true;
                parentID = dtLocTreeItem.Rows[0].ID;
            }
            else
            {
                dbManager.Table = TzTable.LocTreeItem;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocTreeItemFilter.ID;
                dbManager.Criteria.Add(TzLocTreeItemFilter.RangeMinID, TzSQLOperator.LessThanOrEqualTo, searchedLocID);
                dbManager.Criteria.Add(TzLocTreeItemFilter.RangeMaxID, TzSQLOperator.GreaterThanOrEqualTo, searchedLocID);
                // The row with the smallest Depth is taken: if 1–1000 at Depth 0 and 200–300 at
                // Depth 1 both contain 250, the Depth 0 row wins.
                dbManager.Order.Add(TzLocTreeItemFrnFilter.Depth, SortOrder.Ascending);
                TzDataTable dtLocTreeGroup = null;
                bll_error = (TzCommandError)dbManager.dbSelect(out dtLocTreeGroup);
                if (bll_error != TzCommandError.NoError) return bll_error;
                if(dtLocTreeGroup.Rows.Count > 0)
                    parentID = dtLocTreeGroup.Rows[0].ID;
            }

            // send result back to client
            DataTable dtResult = ds_out.Tables.Add("LocTreeItem");
            dtResult.Columns.Add("treeItemFID", typeof(int));
            dtResult.Columns.Add("isItem", typeof(bool));
            row = dtResult.NewRow();
            row["treeItemFID"] = parentID;
            row["isItem"] = selfOwned;
            dtResult.Rows.Add(row);

			return bll_error;
		}
	}
}
