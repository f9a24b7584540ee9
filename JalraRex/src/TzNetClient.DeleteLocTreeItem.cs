/*
 * Deletes one localization tree item, identified by the ID of the first LocTreeItem row in ds_in.
 * It reloads that row from the database, checks that any positive predecessor still exists, and
 * looks for a successor item whose Predecessor points at it. Groups (StringID -1) go to
 * DeleteLocGroup and other items go to DeleteLocItem; when a successor exists, the call gets an
 * extra false argument. An empty "isRemoved" table is added to ds_out only when no successor was
 * found. All queries share one TzDBManager, and Table and SelFlt are set again before each one.
 */
using System.Data;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllDeleteLocTreeItem()
		{
			TzCommandError bll_error = TzCommandError.NoError;
			TzDBManager dbManager = new TzDBManager(this);
			DataSet ds = ds_in;
			TzDataTable dt_options = new TzDataTable(TzTable.LocTreeItem, ds);
			// Only the ID is taken from the client row; the stored copy loaded below decides the
			// predecessor and whether the item is a group.
			int FID = dt_options.Rows[0].ID;
			dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, FID);
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_options);
			if (bll_error != TzCommandError.NoError) return bll_error;
			// An ID that matches no row is reported as "no change" rather than as an
			// identification error.
			if (dt_options.Rows.Count == 0)
			{
				#region TextID 406 = "LocalizationDB: No changes made in database."
				return TzCommandError.tzLocDBDataNotChanged;
				#endregion
			}
			TzDataRow toBeDeleted = dt_options.Rows[0];
			int pre = toBeDeleted[TzLocTreeItemFilter.Predecessor].IntValue;
			// A predecessor of 0 or less means the item heads its sibling chain, so there is
			// nothing to verify.
			if (pre > 0)
			{
				TzDataTable dt_Pre = null;
				dbManager.Table = TzTable.LocTreeItem;
				dbManager.SelFlt = dbManager.SelFlt.All;
                dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, pre);
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_Pre);
				if (bll_error != TzCommandError.NoError) return bll_error;
				if (dt_Pre.Rows.Count == 0)
				{
					#region TextID 902 = "LocalizationDB: Requested item could not be unambiguously identified."
					return TzCommandError.tzLocDBDataUnableIdentify;
					#endregion
				}
			}
			bool skipSuccessorLogic = true;
			int succ = 0;
			TzDataTable dt_Succ = null;
			dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.All;
            // The successor is the row whose Predecessor equals this ID, and only the first
            // match's ID is kept; e.g. if item 12 has Predecessor 7 and item 7 is deleted, succ
            // becomes 12.
            dbManager.Criteria.Add(TzLocTreeItemFilter.Predecessor, TzSQLOperator.EqualTo, FID);
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_Succ);
			if (bll_error != TzCommandError.NoError) return bll_error;
			if (dt_Succ.Rows.Count > 0)
				succ = dt_Succ.Rows[0].ID;

			if (toBeDeleted[TzLocTreeItemFilter.StringID].IntValue == -1)
			{
				if (succ <= 0)
				{
					bll_error = DeleteLocGroup(dbManager, toBeDeleted);
					if (bll_error != TzCommandError.NoError)
						return bll_error;
				}
				else
				{
					bll_error = DeleteLocGroup(dbManager, toBeDeleted, false);
					if (bll_error != TzCommandError.NoError)
						return bll_error;
					// Clearing the flag suppresses the "isRemoved" marker below.
					skipSuccessorLogic = false;
				}
			}
			else
			{
				if (succ <= 0)
				{
					bll_error = DeleteLocItem(dbManager, toBeDeleted);
					if (bll_error != TzCommandError.NoError)
						return bll_error;
				}
				else
				{
					bll_error = DeleteLocItem(dbManager, toBeDeleted, false);
					if (bll_error != TzCommandError.NoError)
						return bll_error;
					skipSuccessorLogic = false;
				}
			}

			if (skipSuccessorLogic)
			{
				// The table has no columns; only its name carries the signal.
				ds_out.Tables.Add(new DataTable("isRemoved"));
			}

			return bll_error;
		}
	}
}
