using System;
using System.Data;
using IxtaVik;
using System.Windows.Forms;

namespace JalraRex
{
	public sealed partial class TzNetClient
    {
		#region ItemManager
		/// <summary>
		/// Creates a tree entry from the first LocTreeItem row of the input; a StringID of -1 in
		/// that row asks for a group, any other value for a text item.
		/// </summary>
		internal TzCommandError bllNewLocTreeItem()
		{
			const int minIDPadding = 1;
			const int maxIDPadding = 1000000;
			TzCommandError bll_error = TzCommandError.NoError;
			TzDBManager dbManager = new TzDBManager(this);
			DataSet ds = ds_in;
			TzDataTable dt_locTreeItem = new TzDataTable(TzTable.LocTreeItem, ds);
			TzDataRow dr_newitem = dt_locTreeItem.Rows[0];
			// A predecessor above zero decides the parent; otherwise a parent above zero appends
			// the entry after its last child, and with neither the tree must still be empty.
			int parentID = dr_newitem[TzLocTreeItemFilter.Parent].IntValue;
			int predecessorID = dr_newitem[TzLocTreeItemFilter.Predecessor].IntValue;

			// 1. determine parent and predecessor values
			if (predecessorID > 0)
			{
				dbManager.Table = TzTable.LocTreeItem;
				dbManager.SelFlt = dbManager.SelFlt.All;
				dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, predecessorID);
				TzDataTable dt_PreParent = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_PreParent);
				if (bll_error != TzCommandError.NoError) return bll_error;
				// The predecessor must match exactly one row, or nothing can be placed after it.
				if (dt_PreParent.Rows.Count != 1)
				{
					#region TextID 902 = "LocalizationDB: Requested item could not be unambiguously identified."
					return TzCommandError.tzLocDBDataUnableIdentify;
					#endregion
				}
				else
				{
					dbManager.Table = TzTable.LocTreeItem;
					dbManager.SelFlt = dbManager.SelFlt.All;
					dbManager.Criteria.Add(TzLocTreeItemFilter.Predecessor, TzSQLOperator.EqualTo, predecessorID);
					TzDataTable dt_PreSuccessor = null;
					bll_error = (TzCommandError)dbManager.dbSelect(out dt_PreSuccessor);
					if (bll_error != TzCommandError.NoError) return bll_error;
					// The predecessor may have no successor yet, so inserting in the middle of a
					// sibling chain is refused.
					if (dt_PreSuccessor.Rows.Count > 1)
					{
						#region TextID 902 = "LocalizationDB: Requested item could not be unambiguously identified."
						return TzCommandError.tzLocDBDataUnableIdentify;
						#endregion
					}
					else if (dt_PreSuccessor.Rows.Count == 1)
					{
						#region TextID 904 = "LocalizationDB: Item is not a group."
						return TzCommandError.tzLocDBDataNotAGroup;
						#endregion
					}
					parentID = dt_PreParent.Rows[0][TzLocTreeItemFilter.Parent].IntValue;
				}
			}
			else
			{
				if (parentID > 0)
				{
					dbManager.Table = TzTable.LocTreeItem;
					dbManager.SelFlt = dbManager.SelFlt.All;
					dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, parentID);
					TzDataTable dt_Parent = null;
					bll_error = (TzCommandError)dbManager.dbSelect(out dt_Parent);
					if (bll_error != TzCommandError.NoError) return bll_error;
					if (dt_Parent.Rows.Count != 1)
					{
						#region TextID 902 = "LocalizationDB: Requested item could not be unambiguously identified."
						return TzCommandError.tzLocDBDataUnableIdentify;
						#endregion
					}
					// Only a group, marked by StringID -1, may take children.
					if (dt_Parent.Rows[0][TzLocTreeItemFilter.StringID].IntValue != -1)
					{
						#region TextID 904 = "LocalizationDB: Item is not a group."
						return TzCommandError.tzLocDBDataNotAGroup;
						#endregion
					}
					dbManager.Table = TzTable.LocTreeItem;
					dbManager.SelFlt = dbManager.SelFlt.All;
					dbManager.Criteria.Add(TzLocTreeItemFilter.Parent, TzSQLOperator.EqualTo, parentID);
					// Sorting by Predecessor descending puts the sibling with the largest
					// predecessor first, and its ID becomes the new entry's predecessor.
					dbManager.Order.Add(TzLocTreeItemFilter.Predecessor, SortOrder.Descending);
					TzDataTable dt_Sibling = null;
					bll_error = (TzCommandError)dbManager.dbSelect(out dt_Sibling);
					if (bll_error != TzCommandError.NoError) return bll_error;
					if (dt_Sibling.Rows.Count == 0)
						predecessorID = 0;
					else
						predecessorID = dt_Sibling.Rows[0].ID;
				}
				else
				{
					// A root entry with no parent and no predecessor is accepted only while the
					// table is empty.
					dbManager.Table = TzTable.LocTreeItem;
					dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocTreeItemFilter.ID;
					int rowCount = 0;
					bll_error = (TzCommandError)dbManager.dbCount(out rowCount);
					if (bll_error != TzCommandError.NoError) return bll_error;
					if (rowCount > 0)
					{
						#region TextID 902 = "LocalizationDB: Requested item could not be unambiguously identified."
						return TzCommandError.tzLocDBDataUnableIdentify;
						#endregion
					}
				}
			}

			// 1. determine range values
			int minID = dr_newitem[TzLocTreeItemFilter.RangeMinID].IntValue;
			// The requested range is clipped to the parent's range, or to 1..1000000 at the root,
			// and starts after the predecessor.
			int maxID = dr_newitem[TzLocTreeItemFilter.RangeMaxID].IntValue;
			int minRange = minIDPadding;
			int maxRange = maxIDPadding;
			// 2. determine parent requirements
			if (parentID > 0)
			{
				dbManager.Table = TzTable.LocTreeItem;
				dbManager.SelFlt = dbManager.SelFlt.All;
				dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, parentID);
				TzDataTable dt_Parent = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_Parent);
				if (bll_error != TzCommandError.NoError) return bll_error;
				// The parent was already checked to exist in step 1 of the predecessor or parent
				// branch, so Rows[0] is there.
				minRange = dt_Parent.Rows[0][TzLocTreeItemFilter.RangeMinID].IntValue;
				maxRange = dt_Parent.Rows[0][TzLocTreeItemFilter.RangeMaxID].IntValue;
			}
			// 3. determine predecessor requirements, if predecessorID is valid
			if (predecessorID > 0)
			{
				dbManager.Table = TzTable.LocTreeItem;
				dbManager.SelFlt = dbManager.SelFlt.All;
				dbManager.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.EqualTo, predecessorID);
				TzDataTable dt_Predecessor = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_Predecessor);
				if (bll_error != TzCommandError.NoError) return bll_error;
				if (dt_Predecessor.Rows[0][TzLocTreeItemFilter.StringID].IntValue == -1)
				{
					// For example, a predecessor group spanning 100..199 makes the new range start
					// at 200.
					minRange = dt_Predecessor.Rows[0][TzLocTreeItemFilter.RangeMaxID].IntValue + 1; // Predecessor is a group and new item has to be inserted after group
				}
				else
				{
					minRange = dt_Predecessor.Rows[0][TzLocTreeItemFilter.StringID].IntValue + 1; // Predecessor is someting else
				}
			}

			// 4. check bounds
			// maybe received bounds were to tight, so we have to shift them
			if (minRange > minID)
				minID = minRange;
			// For example, requested 50..500 under a parent 100..300 after an item with StringID
			// 120 gives 121..300.
			if (maxRange < maxID)
				maxID = maxRange;
			// last test: bounds are too tight, not even one integer left
			if (maxID - minID + 1 <= 0)
			{
				#region TextID 904 = "LocalizationDB: Item is not a group."
				return TzCommandError.tzLocDBDataNotAGroup;
				#endregion
			}

			// everything checked, we update our dataset dataset with informations we have
			// BUT we do not update the 'isGroup' column! this has to be checked for new empty groups
			if (dr_newitem[TzLocTreeItemFilter.StringID].IntValue == -1)
			{
				// we now from the beginning, that we want to create a group, so we simply update the bounds and proceed
				dr_newitem[TzLocTreeItemFilter.RangeMinID].Value = minID;
				dr_newitem[TzLocTreeItemFilter.RangeMaxID].Value = maxID;
			}
			else
			{
				// new item, so it is no group at the beginning
				dr_newitem[TzLocTreeItemFilter.RangeMinID].Value = minID;
				// A text item takes a single number, so its range is minID..minID and that number
				// becomes its StringID.
				dr_newitem[TzLocTreeItemFilter.RangeMaxID].Value = minID;
				// out first task is to prove, if it isn't a group: 
				// check if language string FID exists, if yes the item is no group, if no it is a group!
				TzDataTable dt_newLocItem = new TzDataTable(TzTable.Localization, ds);
				// we check now the Localization dataset for a new item, which should have only one inserted dataRow
				if (dt_newLocItem.Rows.Count != 1)
				{
					#region TextID 406 = "LocalizationDB: No changes made in database."
					return TzCommandError.tzLocDBDataNotChanged;
					#endregion
				}
				int stringID = minID;
				dr_newitem[TzLocTreeItemFilter.StringID].Value = stringID;

				dbManager.Table = TzTable.Localization;
				dbManager.SelFlt = dbManager.SelFlt.All;
				dbManager.Criteria.Add(TzLocalizationFilter.StringID, TzSQLOperator.EqualTo, stringID);
				TzDataTable dt_Localization = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_Localization);
				if (bll_error != TzCommandError.NoError) return bll_error;
				// The chosen StringID must not be in use yet, or texts from two entries would
				// merge.
				if (dt_Localization.Rows.Count > 0)
				{
					#region TextID 901  = "LocalizationDB: The specified data already exists."
					return TzCommandError.tzLocDBDataAlreadyExists;
					#endregion
				}
				// if we are here, our new group is not a group, else we would have returned error
				// now we have to lop over all localization languages and insert the informations to the
				// newly generated iTreeItem
				dbManager.Table = TzTable.LocLanguage;
				dbManager.SelFlt = dbManager.SelFlt.Empty | TzLocLanguageFilter.ID;
				TzDataTable dt_LocLanguage = null;
				bll_error = (TzCommandError)dbManager.dbSelect(out dt_LocLanguage);
				if (bll_error != TzCommandError.NoError) return bll_error;
				// One Localization row is inserted for each language, all sharing the same
				// StringID and differing only by FID.
				foreach (TzDataRow dr in dt_LocLanguage.Rows)
				{
					dbManager.DataRow = dt_newLocItem.Rows[0];
					// The template row is reused for each insert, so its Guid is reset each time.
					dbManager.DataRow.Guid = Guid.Empty;
					dbManager.DataRow[TzLocalizationFilter.StringID].Value = stringID;
					dbManager.DataRow[TzLocalizationFilter.FID].Value = dr.ID;
					bll_error = (TzCommandError)dbManager.dbInsert();
					if (bll_error != TzCommandError.NoError) return bll_error;
				}
			}

			// for both operations we need this
			dr_newitem[TzLocTreeItemFilter.Deleted].Value = false;
			dr_newitem[TzLocTreeItemFilter.InheritDesc].Value = true;
			dr_newitem[TzLocTreeItemFilter.Parent].Value = parentID;
			dr_newitem[TzLocTreeItemFilter.Predecessor].Value = predecessorID;
			// Only the date is stored, not the time of day.
			dr_newitem[TzLocTreeItemFilter.LastEdit].Value = DateTime.Today;

			dbManager.DataRow = dr_newitem;
			dbManager.SelFlt = dbManager.SelFlt.All;
			DataTable returnTable = null;
			bll_error = (TzCommandError)dbManager.dbInsert(out returnTable);
			if (bll_error != TzCommandError.NoError) return bll_error;

			// Nun können wir das Ergebnis der Abfrage zurückschicken
			AddOutTable(returnTable);
			return bll_error;
		}
		#endregion
	}
}
