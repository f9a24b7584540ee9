/*
 * Moves and deletes nodes of a COATreeView tree, where each row stores the ID of its parent and
 * the ID of the sibling it follows (its Pos), with 0 in either meaning none. Both methods read
 * their request from the first row of the "COATreeView" table in ds_in. They reuse one TzDBManager
 * for a series of select, update, count and delete calls and stop at the first step that fails,
 * returning its code. A move unlinks the source from its sibling chain and relinks it in one of
 * three places: after the destination, as the first child of a destination folder, or as the first
 * root item. A delete gathers the node and its folder descendants and checks access and account
 * usage. It then removes the dependent records and nodes, repairs the links of the surviving
 * nodes, and places its results in ds_out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	public sealed partial class TzNetClient : INetClient
	{
		#region Business Logic Layer
		#region COAAccountTemplate
		/// <summary>
		/// Moves node coaTreeViewID_Src within its tree view and main-screen group. A destination
		/// of -1 makes the source the first root item. A Folder destination with action true makes
		/// it the folder's first child, and any other destination places it right after the
		/// destination under the destination's parent. Example: siblings A (Pos 0), B (Pos A) and C
		/// (Pos B); moving B onto C first points C's Pos at A, then sets B's Pos to C, giving the
		/// order A, C, B.
		/// </summary>
		internal TzCommandError bllMoveCOATreeView()
		{
			TzCommandError Response = TzCommandError.eInternalError;
			// Both IDs and the action flag come from the first request row only; a destination ID
			// of -1 means no destination node.
			int iCOATreeViewID_Src = Convert.ToInt32(ds_in.Tables["COATreeView"].Rows[0]["coaTreeViewID_Src"]);
			int iCOATreeViewID_Dst = Convert.ToInt32(ds_in.Tables["COATreeView"].Rows[0]["coaTreeViewID_Dst"]);
			bool bAction = (bool)ds_in.Tables["COATreeView"].Rows[0]["action"];
			DataTable dt_out=null;
			TzDataTable dt_updated = null;
			int iChanges = 0;

			if(iCOATreeViewID_Src == -1)
				return TzCommandError.eCOATreeViewIDNotFound;
			TzDBManager dbm = new TzDBManager(this,false);

			// Get source node
			dbm.Table = TzTable.COATreeView;
			dbm.SelFlt = dbm.SelFlt.Empty |
				TzCOATreeViewFilter.ID |
				TzCOATreeViewFilter.COATreeViewIDParent |
				TzCOATreeViewFilter.COATreeViewIDPos |
				TzCOATreeViewFilter.ItemType |
				TzCOATreeViewFilter.COATreeViewIDTreeView |
				TzCOATreeViewFilter.GroupOnMainScreen;
			dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Src);
			dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
			TzDataTable tHeadSrc = null;
			// The source select is limited to this client, so a source ID belonging to another
			// client is reported as not found. Its tree view, group and Pos are kept because every
			// later chain update is limited to that same tree view and group.
			Response = dbm.dbSelect(out tHeadSrc);
			if (Response != TzCommandError.eNoError)
				return Response;
			if (tHeadSrc == null || tHeadSrc.Rows.Count == 0)
				return TzCommandError.eCOATreeViewIDNotFound;
			int iCOATreeViewIDTreeView_Src = tHeadSrc.Rows[0][TzCOATreeViewFilter.COATreeViewIDTreeView].IntValue;
			int iGroupOnMainScreen_Src = tHeadSrc.Rows[0][TzCOATreeViewFilter.GroupOnMainScreen].IntValue;
			// Holds the source's Pos value, the ID of the sibling it currently follows, or 0 when
			// it is first.
			int iCOATreeViewIDParentBefore_Src = tHeadSrc.Rows[0][TzCOATreeViewFilter.COATreeViewIDPos].IntValue;
			// Parent the source ends up under; filled in from the destination in each branch that
			// has one.
			int iCOATreeViewIDParentAfter =0;

			// Check destination node
			if(iCOATreeViewID_Dst != -1)
			{
				dbm.Table = TzTable.COATreeView;
				dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Dst);
				dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
				TzDataTable tCheckDst = null;
				Response = dbm.dbSelect(out tCheckDst);
				if (Response != TzCommandError.eNoError)
					return Response;
				if (tCheckDst == null || tCheckDst.Rows.Count == 0)
					return TzCommandError.eCOATreeViewIDNotFound;
			}

			// Bypass old parent
			dbm.Table = TzTable.COATreeView;
			// Unlinks the source: the sibling whose Pos points at the source is repointed to the
			// source's own predecessor, closing the gap. With A, B (Pos A), C (Pos B) and source
			// B, C's Pos becomes A. If the source is last in its chain, no row changes.
			dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos;
			dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewIDParentBefore_Src;
			dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDPos, TzSQLOperator.Equal, iCOATreeViewID_Src);
			dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView_Src);
			dbm.Criteria.Add(TzCOATreeViewFilter.GroupOnMainScreen, TzSQLOperator.Equal, iGroupOnMainScreen_Src);
			iChanges = 0;
			Response = dbm.dbUpdate(out iChanges);
			if(Response != TzCommandError.eNoError)
				return Response;
			else if(iChanges > 1 && TzTypesSettings.isDebugMode)
			{
				SendMessage("DEBUG: COATreeView error.", TzCommandError.eNoError);
				return TzCommandError.eInternalError;
			}

			// Add as child of destination item
			if(iCOATreeViewID_Dst != -1)
			{
				dbm.Table = TzTable.COATreeView;
				dbm.SelFlt = dbm.SelFlt.Empty |
					TzCOATreeViewFilter.ID |
					TzCOATreeViewFilter.COATreeViewIDParent |
					TzCOATreeViewFilter.COATreeViewIDPos |
					TzCOATreeViewFilter.ItemType;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Dst);
				dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
				TzDataTable tHeadDst = null;
				Response = dbm.dbSelect(out tHeadDst);
				if (Response != TzCommandError.eNoError)
					return Response;
				// Reads the first row without a count check, relying on the existence check above
				// having found the destination.
				int iCOATreeViewTypeViewDst = tHeadDst.Rows[0][TzCOATreeViewFilter.ItemType].IntValue;

				if (iCOATreeViewTypeViewDst == (int)TzTreeItemType.Folder)
				{
					// Only with action true does a Folder destination receive the source inside
					// it; with false, a folder is treated like any other item and the source goes
					// after it.
					if(bAction == true)
					{
						// Get first child of the destination folder
						iCOATreeViewIDParentAfter = tHeadDst.Rows[0].ID;
						dbm.Table = TzTable.COATreeView;
						dbm.SelFlt = dbm.SelFlt.All;
						dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView_Src);
						dbm.Criteria.Add(TzCOATreeViewFilter.GroupOnMainScreen, TzSQLOperator.Equal, iGroupOnMainScreen_Src);
						dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDParent, TzSQLOperator.Equal, iCOATreeViewID_Dst);
						dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.NotEqual, iCOATreeViewID_Src);
						dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDPos,TzSQLOperator.Equal,0);
						Response = dbm.dbSelect(out dt_updated);
						if (Response != TzCommandError.eNoError)
							return Response;
						else
						{
							if(dt_updated.Rows.Count != 0)
							{
								// More than one first child is rejected only in debug mode;
								// otherwise the first row returned is shifted.
								if(dt_updated.Rows.Count > 1 && TzTypesSettings.isDebugMode)
								{
									SendMessage("DEBUG: COATreeView error.", TzCommandError.eNoError);
									return TzCommandError.eInternalError;
								}
								else
								{
									dbm.Table = TzTable.COATreeView;
									// The old first child now follows the source, so it becomes
									// the second child.
									dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewID_Src;
									dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos;
									dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, dt_updated.Rows[0].ID);
									iChanges = 0;
									Response = dbm.dbUpdate(out iChanges);
									if (Response != TzCommandError.eNoError)
										return Response;
								}
							}
						}
						//Update
						dbm.Table = TzTable.COATreeView;
						// The source gets Pos 0 and the folder as its parent. This branch returns
						// here with the updated source row rather than reaching the shared end of
						// the method.
						dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = 0;
						dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDParent].Value = iCOATreeViewIDParentAfter;
						dbm.SelFlt = dbm.SelFlt.All;
						dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos |
							TzCOATreeViewFilter.COATreeViewIDParent;
						dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Src);
						Response = dbm.dbUpdate(out dt_out);
						if (Response != TzCommandError.eNoError)
							return Response;
						ds_out.Tables.Add(dt_out);
						return Response;
					}
					else
					{
						// For sibling placement, the source takes the destination's parent.
						iCOATreeViewIDParentAfter = tHeadDst.Rows[0][TzCOATreeViewFilter.COATreeViewIDParent].IntValue;
					}
				}
				else
					iCOATreeViewIDParentAfter = tHeadDst.Rows[0][TzCOATreeViewFilter.COATreeViewIDParent].IntValue;

				// Update new parent
				dbm.Table = TzTable.COATreeView;
				// The item that followed the destination now follows the source, which keeps the
				// chain intact; its parent is set to the destination's parent. In the A, C, B
				// example, no row has Pos C, so nothing changes here.
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewID_Src;
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDParent].Value = iCOATreeViewIDParentAfter;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos | TzCOATreeViewFilter.COATreeViewIDParent;
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDPos, TzSQLOperator.Equal, tHeadDst.Rows[0].ID);
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView_Src);
				dbm.Criteria.Add(TzCOATreeViewFilter.GroupOnMainScreen, TzSQLOperator.Equal, iGroupOnMainScreen_Src);
				iChanges = 0;
				Response = dbm.dbUpdate(out iChanges);
				if (Response != TzCommandError.eNoError)
					return Response; 
				else if(iChanges > 1 && TzTypesSettings.isDebugMode)
				{
					SendMessage("DEBUG: COATreeView error.", TzCommandError.eNoError);
					return TzCommandError.eInternalError;
				}

				// Update modified node
				dbm.Table = TzTable.COATreeView;
				// The source now follows the destination and shares its parent, which completes
				// the insertion.
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewID_Dst;
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDParent].Value = tHeadDst.Rows[0][TzCOATreeViewFilter.COATreeViewIDParent].IntValue;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos |
					TzCOATreeViewFilter.COATreeViewIDParent;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Src);
				Response = dbm.dbUpdate(out dt_out);
				if (Response != TzCommandError.eNoError)
					return Response;
			}
			// Add as first row of main
			else
			{
				// With no destination, finds the current first root item: parent 0 and Pos 0
				// within the same tree view and group.
				dbm.Table = TzTable.COATreeView;
				dbm.SelFlt = dbm.SelFlt.Empty |
					TzCOATreeViewFilter.ID |
					TzCOATreeViewFilter.COATreeViewIDParent |
					TzCOATreeViewFilter.COATreeViewIDPos |
					TzCOATreeViewFilter.ItemType;
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView_Src);
				dbm.Criteria.Add(TzCOATreeViewFilter.GroupOnMainScreen, TzSQLOperator.Equal, iGroupOnMainScreen_Src);
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDParent, TzSQLOperator.Equal, 0);
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDPos, TzSQLOperator.Equal, 0);
				Response = dbm.dbSelect(out dt_updated);
				if (Response != TzCommandError.eNoError)
					return Response;
				else
				{
					if(dt_updated.Rows.Count != 0)
					{
					// Several first root items stop an attached debugger and fail in debug mode;
					// otherwise the first row returned is used.
					if(dt_updated.Rows.Count > 1)
					{
						if(System.Diagnostics.Debugger.IsAttached)
							System.Diagnostics.Debugger.Break();
						if(TzTypesSettings.isDebugMode)
						{
							SendMessage("DEBUG: COATreeView error.", TzCommandError.eNoError);
							return TzCommandError.eInternalError;
						}
					}
					// Update first row's parent
					dbm.Table = TzTable.COATreeView;
					// The former first root item now follows the source.
					dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewID_Src;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos;
					dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, dt_updated.Rows[0].ID);
					iChanges = 0;
					Response = dbm.dbUpdate(out iChanges);
					if (Response != TzCommandError.eNoError)
						return Response;
					}
				}

				// Update parent of source
				dbm.Table = TzTable.COATreeView;
				// The source becomes the first root item, with Pos and Parent both set to 0.
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDPos].Value = 0;
				dbm.DataRow[TzCOATreeViewFilter.COATreeViewIDParent].Value = 0;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.COATreeViewIDPos |
					TzCOATreeViewFilter.COATreeViewIDParent;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID_Src);
				Response = dbm.dbUpdate(out dt_out);
				if (Response != TzCommandError.eNoError)
					return Response;
			}
			// Both non-folder branches end here; dt_out holds the source row as returned by the
			// last update.
			ds_out.Tables.Add(dt_out);
			return Response;
		}
		/// <summary>
		/// Deletes tree node coaTreeViewID and every folder descendant, after checking Delete
		/// access for its item type. When the node's GroupOnMainScreenAccountsDescription flag is
		/// set, the collected accounts are checked for use and deleted with their dependent data,
		/// and their nodes in any tree view are removed. Without the flag, only nodes in the same
		/// tree view that refer to those accounts are added.
		/// </summary>
		internal TzCommandError bllDeleteCOATreeView()
		{
			TzCommandError Response = TzCommandError.eNoError;
			int iCOATreeViewID = Convert.ToInt32(ds_in.Tables["COATreeView"].Rows[0]["coaTreeViewID"]);

			// get node to remove
			TzDBManager dbm = new TzDBManager(this, TzTable.COATreeView);
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt |
				TzCOATreeViewFrnFilter.ClientID |
				TzCOATreeViewFrnFilter.GroupOnMainScreenAccountsDescription;
			dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, iCOATreeViewID);
			dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
			TzDataTable tData = null;
			Response = dbm.dbSelect(out tData);
			if (Response != TzCommandError.eNoError)
				return Response;
			// Exactly one row is required; because of the client filter, other clients' node IDs
			// are reported as not found.
			if (tData == null || tData.Rows.Count != 1)
				return TzCommandError.eCOATreeViewIDNotFound;
			TzDataRow drItem = new TzDataRow(tData.Rows[0], false);

			bool bIsParentOfAccount = drItem[TzCOATreeViewFrnFilter.GroupOnMainScreenAccountsDescription].BooleanValue;
			int iCOATreeViewIDTreeView = drItem[TzCOATreeViewFilter.COATreeViewIDTreeView].IntValue;
			TzTreeItemType iCOATreeViewTypeView = (TzTreeItemType)drItem[TzCOATreeViewFilter.ItemType].IntValue;

			// Each listed item type needs Delete access on its own area; a type not listed here
			// passes without any check.
			switch (iCOATreeViewTypeView)
			{
				case TzTreeItemType.Account:
					if (!Access(TzAccessArea.COATreeViewAffectAccount, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.Footer:
					if (!Access(TzAccessArea.COATreeViewAffectFooter, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.FooterPage:
					if (!Access(TzAccessArea.COATreeViewAffectFooterPage, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.Folder:
					if (!Access(TzAccessArea.COATreeViewAffectFolder, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.Function:
					if (!Access(TzAccessArea.COATreeViewAffectFunction, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.Header:
					if (!Access(TzAccessArea.COATreeViewAffectHeader, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
				case TzTreeItemType.HeaderPage:
					if (!Access(TzAccessArea.COATreeViewAffectHeaderPage, TzAccessMethod.Delete))
						return TzCommandError.eAccessDenined;
					break;
			}
			// The last item of this type may not be removed
			if (bIsParentOfAccount && iCOATreeViewTypeView == TzTreeItemType.HeaderPage)
			{
				dbm.Table = TzTable.COATreeView;
				dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID;
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, drItem[TzCOATreeViewFilter.COATreeViewIDTreeView].IntValue);
				dbm.Criteria.Add(TzCOATreeViewFilter.GroupOnMainScreen, TzSQLOperator.Equal, drItem[TzCOATreeViewFilter.GroupOnMainScreen].IntValue);
				dbm.Criteria.Add(TzCOATreeViewFilter.ItemType, TzSQLOperator.Equal, (int)iCOATreeViewTypeView);
				int iHaveOtherAccounts = 0;
				Response = dbm.dbCount(out iHaveOtherAccounts);
				if (Response != TzCommandError.eNoError)
					return Response;
				else if (iHaveOtherAccounts == 1)
					return TzCommandError.eActionNotAllowed;
			}

			// FILTERS Var Init
			List<int> listAccounts = new List<int>();
			List<int> listIDToRemove = new List<int>();
			Dictionary<int, TzDataRow> dicOfIDToRemove = new Dictionary<int, TzDataRow>();
			// Collect the childs
			for (int iTableRemoveInitOrder = 0; iTableRemoveInitOrder < tData.Rows.Count; iTableRemoveInitOrder++)
			{
				//initial ID
				TzDataRow ParentItem = tData.Rows[iTableRemoveInitOrder];
				int iParentID = ParentItem.ID;
				dicOfIDToRemove.Add(iParentID, ParentItem);

				//childs
				TzTreeItemType iTableToRemoveType2 = (TzTreeItemType)ParentItem[TzCOATreeViewFilter.ItemType].IntValue;
				switch (iTableToRemoveType2)
				{
					case TzTreeItemType.Account:
						// Account nodes contribute their account template ID, not their node ID;
						// it is used for the usage checks and for finding other nodes of the same
						// account.
						listAccounts.Add(ParentItem[TzCOATreeViewFilter.COAAccountTemplateID].IntValue);

						break;
					case TzTreeItemType.Folder:
						listIDToRemove.Add(iParentID);
						dbm.Table = TzTable.COATreeView;
						// SelFlt is OR-ed onto the previous selection. The child rows need
						// ItemType and COAAccountTemplateID so that later passes of the loop can
						// classify them.
						dbm.SelFlt = dbm.SelFlt |
							TzCOATreeViewFilter.ID |
							TzCOATreeViewFilter.COATreeViewIDParent |
							TzCOATreeViewFilter.COATreeViewIDPos |
							TzCOATreeViewFilter.ItemType |
							TzCOATreeViewFilter.COAAccountTemplateID;
						dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDParent, TzSQLOperator.Equal, iParentID);
						TzDataTable tChilds = null;
						Response = dbm.dbSelect(out tChilds);
						if (Response != TzCommandError.eNoError)
							return Response;
						foreach (TzDataRow dr in tChilds.Rows)
							tData.Rows.Add(dr);
						break;
				}
			}

			// Try to delete the accounts
			DataTable tDeleteAccounts = new DataTable("Account");
			tDeleteAccounts.Columns.Add("accountID", typeof(int));

			foreach (int accountID in listAccounts)
			{
				DataRow drNewDeleteRow = tDeleteAccounts.NewRow();
				drNewDeleteRow["accountID"] = accountID;
				tDeleteAccounts.Rows.Add(drNewDeleteRow);
			}

			if (listAccounts.Count > 0 && bIsParentOfAccount)
			{
				int iCount = 0;
				DataTable dtTemp = null;
				bool bIsUsed = false;

				System.Text.StringBuilder IDList = new System.Text.StringBuilder();
				for (int i = 0; i < listAccounts.Count; i++)
				{
					if (i > 0)
						IDList.Append(",");
					IDList.Append(listAccounts[i].ToString());
				}

				// Each usage check runs before anything is removed, in this order: postings, VAT
				// rates, bank accounts. The first match stops the delete with its own error code.
				Response = TransactionCommon.Posting.dbIsAccountsUsedInPostings(this, ref dtTemp, ref bIsUsed, listAccounts, string.Empty);
				if (Response != TzCommandError.eNoError)
					return Response;
				else if (bIsUsed)
					return TzCommandError.eCOAAccountTemplateIdIsUsedInPosting;

				// Check whether an account to delete is selected in a VAT rate
				dbm.Table = TzTable.VATRate;
				dbm.Criteria.Add(TzVATRateFilter.COAAccountTemplateID, TzSQLOperator.List, listAccounts);
				Response = dbm.dbCount(out iCount);
				if (Response != TzCommandError.eNoError)
					return Response;
				else if (iCount > 0)
					return TzCommandError.eCOAAccountTemplateIdIsUsedInVATRate;

				// Check whether an account to delete is selected in a bank account
				dbm.Table = TzTable.BankAccount;
				dbm.Criteria.Add(TzBankAccountFilter.COAAccountTemplateID, TzSQLOperator.List, listAccounts);
				Response = dbm.dbCount(out iCount);
				if (Response != TzCommandError.eNoError)
					return Response;
				else if (iCount > 0)
					return TzCommandError.eCOAAccountTemplateIdIsUsedInBank;

				// Delete the account starting balance
				Response = TzResultManager.RemoveAccountStartingBalance(this, listAccounts);
				if (Response != TzCommandError.eNoError)
					return Response;

				dbm = new TzDBManager(this, TzTable.Account);
				dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.List, listAccounts);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;
				// Balance
				dbm.Table = TzTable.Balance;
				dbm.Criteria.Add(TzBalanceFilter.COAAccountTemplateID, TzSQLOperator.List, listAccounts);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;
				// Budget Planning
				dbm.Table = TzTable.BudgetPeriod;
				dbm.Criteria.Add(TzBudgetPeriodFilter.COAAccountTemplateID, TzSQLOperator.List, listAccounts);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;

				//CurrencyExchange
				dbm.Table = TzTable.Currency;
				// UpdFlt is combined with |=, so the second currency update writes both the
				// positive and the negative column on rows whose negative column matches.
				dbm.UpdFlt |= TzCurrencyFilter.COAAccountIDPositive;
				dbm.Criteria.Add(TzCurrencyFilter.COAAccountIDPositive, TzSQLOperator.List, listAccounts);
				DataTable dtTempAffected = null;
				Response = dbm.dbUpdate(out dtTempAffected);
				if (Response != TzCommandError.eNoError)
					return Response;

				dbm.Table = TzTable.Currency;
				dbm.UpdFlt |= TzCurrencyFilter.COAAccountIDNegative;
				dbm.Criteria.Add(TzCurrencyFilter.COAAccountIDNegative, TzSQLOperator.List, listAccounts);
				Response = dbm.dbUpdate(out dtTempAffected);
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			if (listAccounts.Count > 0)
			{
				// Gathers the nodes that point at one of the collected accounts, limited to the
				// deleted node's tree view when the flag is clear. New IDs are added to both the
				// dictionary and tData so that their rows are available for link repair.
				dbm.Table = TzTable.COATreeView;
				dbm.SelFlt = dbm.SelFlt |
					TzCOATreeViewFilter.ID |
					TzCOATreeViewFilter.COATreeViewIDParent |
					TzCOATreeViewFilter.COATreeViewIDPos;
				dbm.Criteria.Add(TzCOATreeViewFilter.COAAccountTemplateID, TzSQLOperator.List, listAccounts);
				// Only the same tree view.
				if (!bIsParentOfAccount)
					dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView);
				TzDataTable tItemsForDelete = null;

				Response = dbm.dbSelect(out tItemsForDelete);
				if (Response != TzCommandError.eNoError)
					return Response;
				// Just Add
				foreach (TzDataRow dr in tItemsForDelete.Rows)
				{
					int iIDForDelete = dr.ID;
					if (!dicOfIDToRemove.ContainsKey(iIDForDelete))
					{
						dicOfIDToRemove.Add(iIDForDelete, dr);
						tData.Rows.Add(dr);
					}
				}
			}

			// Deletion of nodes...
			List<int> lIDValuesToDelete = new List<int>(dicOfIDToRemove.Count);
			// Always holds at least the requested node, which the first loop pass added.
			lIDValuesToDelete.AddRange(dicOfIDToRemove.Keys);

			DataTable dtAffected = null;
			if (lIDValuesToDelete.Count > 0)
			{
				//criteria
				dbm.Table = TzTable.COATreeView;
				// Snapshot of the nodes to delete, taken before deletion, limited to the original
				// tree view and ordered by Description; AddOutTable returns it at the end.
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzCOATreeViewFrnFilter.COATreeViewIDParentAccountsNumber;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.List, lIDValuesToDelete);
				dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDTreeView, TzSQLOperator.Equal, iCOATreeViewIDTreeView);
				dbm.Order.Add(TzCOATreeViewFilter.Description);
				Response = dbm.dbSelect(out dtAffected);
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			if (listIDToRemove.Count > 0)
			{
				// Saved view state is cleared for the deleted folders only.
				dbm.Table = TzTable.COATreeViewState;
				dbm.Criteria.Add(TzCOATreeViewStateFilter.COATreeViewIDEditItem, TzSQLOperator.List, listIDToRemove);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			// Delete COATreeView Counters On COATreeView
			if (lIDValuesToDelete.Count > 0)
			{
				dbm.Table = TzTable.CounterDetail;
				// Counter details are removed if either their account column or their header
				// column names a deleted node.
				dbm.Criteria.Add(TzCounterDetailFilter.COATreeViewIDCOATreeViewAccount, TzSQLOperator.List, lIDValuesToDelete);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.Add(TzCounterDetailFilter.COATreeViewIDCOATreeViewHeader, TzSQLOperator.List, lIDValuesToDelete);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			// DELETE COATreeView
			if (lIDValuesToDelete.Count > 0)
			{
				dbm.Table = TzTable.COATreeView;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.List, lIDValuesToDelete);
				Response = dbm.dbDelete();
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			// Reparation of links
			dbm.Table = TzTable.COATreeView;
			dbm.SelFlt = dbm.SelFlt.Empty |
				TzCOATreeViewFilter.ID |
				TzCOATreeViewFilter.COATreeViewIDParent |
				TzCOATreeViewFilter.COATreeViewIDPos;
			dbm.Criteria.BeginGroup();
			dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDPos, TzSQLOperator.List, lIDValuesToDelete);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
			dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewIDParent, TzSQLOperator.List, lIDValuesToDelete);
			dbm.Criteria.EndGroup();
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
			dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
			TzDataTable dtLinkedNodes = null;
			Response = dbm.dbSelect(out dtLinkedNodes);
			if (Response != TzCommandError.eNoError)
				return Response;
			foreach (TzDataRow dr in dtLinkedNodes.Rows)
			{
				int iCOATreeViewIDPos = dr[TzCOATreeViewFilter.COATreeViewIDPos].IntValue;
				int iCOATreeViewIDParent = dr[TzCOATreeViewFilter.COATreeViewIDParent].IntValue;
				// The row itself becomes the update source and UpdFlt is reset, so each update
				// writes only the columns changed for that row.
				dbm.DataRow = dr;
				dbm.UpdFlt = dbm.UpdFlt.Empty;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, dr.ID);
				if (iCOATreeViewIDPos != 0 && dicOfIDToRemove.ContainsKey(iCOATreeViewIDPos))
				{
					bool bIsUpdateLinks = false;
					// The walk uses the deleted rows held in memory, because they are already gone
					// from the table. Example: A, B (Pos A, deleted), D (Pos B, deleted), C (Pos
					// D); C's Pos goes from D to B to A. A chain ending in 0 makes the node first.
					while (dicOfIDToRemove.ContainsKey(iCOATreeViewIDPos))
					{
						iCOATreeViewIDPos = dicOfIDToRemove[iCOATreeViewIDPos][TzCOATreeViewFilter.COATreeViewIDPos].IntValue;
						bIsUpdateLinks = true;
					}
					if (!bIsUpdateLinks)
						iCOATreeViewIDPos = 0;
					dbm.UpdFlt |= TzCOATreeViewFilter.COATreeViewIDPos;
					dr[TzCOATreeViewFilter.COATreeViewIDPos].Value = iCOATreeViewIDPos;
				}
				if (iCOATreeViewIDParent != 0 && dicOfIDToRemove.ContainsKey(iCOATreeViewIDParent))
				{
					bool bIsUpdateLinks = false;
					// Climbs the parents the same way until it reaches a surviving ancestor or 0,
					// the root level.
					while (dicOfIDToRemove.ContainsKey(iCOATreeViewIDParent))
					{
						iCOATreeViewIDParent = dicOfIDToRemove[iCOATreeViewIDParent][TzCOATreeViewFilter.COATreeViewIDParent].IntValue;
						bIsUpdateLinks = true;
					}
					if (!bIsUpdateLinks)
						iCOATreeViewIDPos = 0;
					dbm.UpdFlt |= TzCOATreeViewFilter.COATreeViewIDParent;
					dr[TzCOATreeViewFilter.COATreeViewIDParent].Value = iCOATreeViewIDParent;
				}
				int iChanges = 0;
				Response = dbm.dbUpdate(out iChanges);
				if (Response != TzCommandError.eNoError)
					return Response;
			}

			//Remove new tables
			if (bIsParentOfAccount && tDeleteAccounts.Rows.Count > 0)
			{
				// The account removal table is processed only when the flag is set; the request
				// table itself is processed in every case, and both write into ds_out.
				Response = new TzRemover(tDeleteAccounts).Remove(this, ds_out);
				if (Response != TzCommandError.eNoError)
					return Response;

			}
			Response = new TzRemover(ds_in.Tables["COATreeView"]).Remove(this, ds_out);
			if (Response != TzCommandError.eNoError)
				return Response;

			// Returns the snapshot taken before deletion, so the client sees the rows as they
			// were.
			AddOutTable(dtAffected, null, true);

			return Response;

		}
		#endregion

		#endregion
	}
}
