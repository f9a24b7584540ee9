/*
 * Saves edits to one tree item and, when the item is not a group, to its string in the session
 * language. The stored StringID is read by ID to decide group (-1) versus item; an item also
 * requires a Localization row in ds_in. The tree row update writes only InheritDesc, Name and
 * LastEdit (today) and must hit exactly one row. The string update writes only StringContent and
 * StringComment for FID LocLanguageID and that StringID, again exactly one row. Finally the tree
 * row is reselected into the output, and for items the in-memory TzLocalization entry is refreshed
 * from the database.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
		internal TzCommandError bllSaveLocTreeItem()
		{
			TzCommandError bll_error = TzCommandError.NoError;
			TzDBManager dbManager = new TzDBManager(this);
			DataSet ds = ds_in;
			TzDataTable dt_SaveTreeItem = new TzDataTable(TzTable.LocTreeItem, ds);
			TzDataRow dr_SaveItem = dt_SaveTreeItem.Rows[0];
			// The client row's ID is the key for every query and update below.
			int FID = dr_SaveItem.ID;
			TzDataTable dt_SaveLocItem = new TzDataTable(TzTable.Localization, ds);
			TzDataRow dr_SaveLocItem = null;

			dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocTreeItemFilter.StringID;
            dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, FID);
			TzDataTable dt_ItemInfos = null;
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_ItemInfos);
			if (bll_error != TzCommandError.NoError) return bll_error;
			// Both zero matches and several matches are reported as "no change".
			if (dt_ItemInfos.Rows.Count != 1)
			{
				#region TextID 406 = "LocalizationDB: No changes made in database."
				return TzCommandError.tzLocDBDataNotChanged;
				#endregion
			}
			int stringID = dt_ItemInfos.Rows[0][TzLocTreeItemFilter.StringID].IntValue;
			// Group status comes from the stored StringID, not from the client's row.
			bool isGroup = (stringID == -1);
			
			if (!isGroup)
			{
				if (dt_SaveLocItem.Rows.Count == 0)
				{
					#region TextID 406 = "LocalizationDB: No changes made in database."
					return TzCommandError.tzLocDBDataNotChanged;
					#endregion
				}
				// Only the first incoming Localization row is used.
				dr_SaveLocItem = dt_SaveLocItem.Rows[0];
			}

			dbManager.DataRow = dr_SaveItem;
			dbManager.DataRow[TzLocTreeItemFilter.LastEdit].Value = DateTime.Today;
			// Other columns in the client row, such as Parent, Predecessor or the ranges, are not
			// written.
			dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzLocTreeItemFilter.InheritDesc | TzLocTreeItemFilter.Name | TzLocTreeItemFilter.LastEdit;
			dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, FID);
			int rowCount = 0;
			bll_error = (TzCommandError)dbManager.dbUpdate(out rowCount);
			if (bll_error != TzCommandError.NoError) return bll_error;
			if (rowCount != 1)
			{
				#region TextID 406 = "LocalizationDB: No changes made in database."
				return TzCommandError.tzLocDBDataNotChanged;
				#endregion
			}

			if (!isGroup)
			{
				dbManager.DataRow = dr_SaveLocItem;
				dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzLocalizationFilter.StringContent | TzLocalizationFilter.StringComment;
				dbManager.Criteria.Add(TzLocalizationFilter.FID, TzSQLOperator.EqualTo, this.LocLanguageID);
				dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, stringID);
				rowCount = 0;
				bll_error = (TzCommandError)dbManager.dbUpdate(out rowCount);
				if (bll_error != TzCommandError.NoError) return bll_error;
				// A count other than one here means no string row exists for this language and
				// StringID, or several do; this is reported as an internal error.
				if (rowCount != 1)
				{
					#region TextID 1 = "Unknown error - Internal error!"
					return TzCommandError.tzUnknownErrorInternal;
					#endregion
				}
			}

			// ok, now select LocTreeItem dataset and send the updated dataset back to the client!
			dbManager.Table = TzTable.LocTreeItem;
			dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, FID);
			DataTable dt_SavedItem = null;
			bll_error = (TzCommandError)dbManager.dbSelect(out dt_SavedItem);
			if (bll_error != TzCommandError.NoError) return bll_error;
			// we add the localized item description to the tree item to be able to show it directly in TreeView
			// because changing the localization strings does not trigger an GetLocTreeView we have to update it afterwards
			AddOutTable(dt_SavedItem);
			if (!isGroup)
			{
				dbManager.Table = TzTable.Localization;
				dbManager.SelFlt = dbManager.SelFlt.All;
	            dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, stringID);
				// The language is matched through the foreign language-string column against
				// TzTypesSettings.LocLanguage, not through FID.
				dbManager.Criteria.Add(TzLocalizationFrnFilter.FIDLanguageString, TzSQLOperator.EqualTo, TzTypesSettings.LocLanguage);
				TzDataTable dt_UpdatedLocalization = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_UpdatedLocalization);
				if (bll_error != TzCommandError.NoError) return bll_error;
				dr_SaveLocItem = dt_UpdatedLocalization.Rows[0];
				// The refreshed StringID, content and comment are pushed into the shared
				// TzLocalization store.
				TzLocalization.SetLocalization(new TzLocalizationInfo(Convert.ToInt32(dr_SaveLocItem[TzLocalizationFilter.StringID].IntValue), Convert.ToString(dr_SaveLocItem[TzLocalizationFilter.StringContent].StringValue), Convert.ToString(dr_SaveLocItem[TzLocalizationFilter.StringComment].StringValue)));
			}

			return bll_error;
		}
	}
}
