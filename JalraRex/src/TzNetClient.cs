/*
 * Server-side commands for a client's cost-center tree, written as a part of TzNetClient: save
 * (insert or update), delete, read one item, and list an item's postings with a running balance.
 * Each command checks the single CostCenter input row in ds_in with
 * TzDataManager.CheckInputValues. It then runs its queries through a fresh TzDBManager limited to
 * ClientID and returns the first error code other than NoError. Results go out through
 * AddOutTable. Rows are chained through SuperID within a SrcClientID group, and save and delete
 * rewrite that chain. Save and read both finish with GetAllCostCenters, which adds a "CostCenters"
 * list table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// Class TzNetClient
	/// </summary>
	public sealed partial class TzNetClient : INetClient
	{
		/// <summary>
		/// Validates the input row, stamps it with ClientID and UserID, and rejects duplicate
		/// names. It then inserts or updates depending on whether the ID exists for this client.
		/// The result row and any relinked neighbour go out before the re-check and the CostCenters
		/// list.
		/// </summary>
		internal TzCommandError bllSaveCCTreeItem()
		{
			TzCommandError err = TzDataManager.CheckInputValues(this, (Enum)TzTable.CostCenter, 1, TzFilter.EmptyFilter | TzCostCenterFilter.ID | TzCostCenterFilter.Name
				| TzCostCenterFilter.Class | TzCostCenterFilter.InactiveFlag | TzCostCenterFilter.AccMethodFlag | TzCostCenterFilter.SubTreeFlag | TzCostCenterFilter.Description);
			if (err != TzCommandError.NoError)
				return err;
			TzDataRow costCenterRow = new TzDataTable((Enum)TzTable.CostCenter, ds_in).Rows[0];
			costCenterRow[TzCostCenterFilter.ClientID].Value = ClientID;
			costCenterRow[TzCostCenterFilter.UserID].Value = UserID;

			// InWorkFlag is read from the input row before any database work; when set,
			// SaveCostCenterMethod is called with the final ID in both the insert and update
			// branches.
			bool switchToSelCostCenters = costCenterRow[TzCostCenterFrnFilter.InWorkFlag].BooleanValue;

			TzDBManager dbMgr = new TzDBManager(this, false);
			int count = 0;
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			// Names are unique per client after trimming. When updating, the row's own ID is
			// excluded: saving ID 7 as "A" counts only other rows named "A", and any match returns
			// CostCenterNameExist.
			dbMgr.Criteria.Add(TzCostCenterFilter.Name, TzSQLOperator.Equal, costCenterRow[TzCostCenterFilter.Name].StringTrimValue);
			if (costCenterRow.ID != -1)
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.NotEqual, costCenterRow.ID);
			err = dbMgr.dbCount(out count);
			if (err != TzCommandError.NoError)
				return err;
			if (count > 0)
				return TzCommandError.CostCenterNameExist;
			// An ID that does not exist for this client is reset to -1, so it is inserted as new
			// rather than updated.
			count = 0;
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
			err = dbMgr.dbCount(out count);
			if (err != TzCommandError.NoError)
				return err;
			if (count == 0)
				costCenterRow.ID = -1;

			TzDataTable dt = null;
			TzDataTable dtTmp = null;
			dbMgr.Table = (Enum)TzTable.CostCenter;
			if (costCenterRow.ID == -1)
			{
				if (!Access(TzAccessMethod.Add))
					return TzCommandError.NoAccessDenied;
				int srcClientFilterID = costCenterRow[TzCostCenterFilter.SrcClientID].IntValue;
				int superFilterID = costCenterRow[TzCostCenterFilter.SuperID].IntValue;
				// Both values at -1 means no position was given, and both are set to 0 before the
				// checks below.
				if ((srcClientFilterID == -1) && (superFilterID == -1))
				{
					costCenterRow[TzCostCenterFilter.SrcClientID].Value = srcClientFilterID = 0;
					costCenterRow[TzCostCenterFilter.SuperID].Value = superFilterID = 0;
				}
				// A nonzero SuperID must name exactly one active row of this client. That row's
				// SrcClientID replaces the input's, so the new row joins the group of the row it
				// follows. For example, input SrcClientID 0 with SuperID 12, where row 12 has
				// SrcClientID 5, saves SrcClientID 5.
				if (superFilterID != 0)
				{
					dbMgr.Table = (Enum)TzTable.CostCenter;
					dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID | TzCostCenterFilter.SrcClientID;
					dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, superFilterID);
					dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
					dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
					dtTmp = null;
					err = dbMgr.dbSelect(out dtTmp);
					if (err != TzCommandError.NoError)
						return err;
					if (dtTmp.Rows.Count != 1)
						return TzCommandError.CostCenterSuperIDNotExist;
					int srcClientField = dtTmp.Rows[0][TzCostCenterFilter.SrcClientID].IntValue;
					if (srcClientField != srcClientFilterID)
						costCenterRow[TzCostCenterFilter.SrcClientID].Value = srcClientFilterID = srcClientField;
				}
				// A nonzero SrcClientID, taken either from the input or from the SuperID row, must
				// also be exactly one active row of this client.
				if (srcClientFilterID != 0)
				{
					dbMgr.Table = (Enum)TzTable.CostCenter;
					dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID;
					dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, srcClientFilterID);
					dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
					dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
					dtTmp = null;
					err = dbMgr.dbSelect(out dtTmp);
					if (err != TzCommandError.NoError)
						return err;
					if (dtTmp.Rows.Count != 1)
						return TzCommandError.CostCenterSrcClientIDNotExist;
				}
				dbMgr.DataRow = costCenterRow;
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID;
				dtTmp = null;
				err = dbMgr.dbInsert(out dtTmp);
				if (err != TzCommandError.NoError)
					return err;
				// The inserted row returned by dbInsert replaces the input row, so the steps below
				// use the newly assigned ID.
				costCenterRow = dtTmp.Rows[0];
				if (switchToSelCostCenters)
				{
					err = SaveCostCenterMethod(costCenterRow.ID);
					if (err != TzCommandError.NoError)
						return err;
				}
				// Reloads the full new row with InWorkFlag into dt, which becomes the output
				// table.
				dbMgr.DataRow = costCenterRow;
				dbMgr.SelFlt = dbMgr.SelFlt.All;
				dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
				err = dbMgr.dbSelect(out dt);
				if (err != TzCommandError.NoError)
					return err;
				// Looks for the row that already followed the same SuperID in the same group. More
				// than one such row is logged and returned as GenericDBError, even though the
				// insert has already run.
				dbMgr.Table = (Enum)TzTable.CostCenter;
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID;
				dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
				dbMgr.Criteria.Add(TzCostCenterFilter.SrcClientID, TzSQLOperator.Equal, srcClientFilterID);
				dbMgr.Criteria.Add(TzCostCenterFilter.SuperID, TzSQLOperator.Equal, superFilterID);
				dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.NotEqual, costCenterRow.ID);
				dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
				err = dbMgr.dbSelect(out dtTmp);
				if (err != TzCommandError.NoError)
					return err;
				if (dtTmp.Rows.Count > 1)
				{
					string msg = "CC elements more than one";
					TzServer.LogMessage(null, msg);
					AddErrorMessage(msg);
					return TzCommandError.GenericDBError;
				}
				else if (dtTmp.Rows.Count == 1)
				{
					// The former successor is relinked behind the new row. With row 20 having
					// SuperID 12, inserting row 30 with SuperID 12 sets row 20's SuperID to 30.
					// UpdFlt limits the write to SuperID.
					int id = dtTmp.Rows[0].ID;
					dbMgr.Table = (Enum)TzTable.CostCenter;
					dbMgr.SelFlt = dbMgr.SelFlt.All;
					dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
					dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzCostCenterFilter.SuperID;
					dbMgr.DataRow[TzCostCenterFilter.SuperID].Value = costCenterRow.ID;
					dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, id);
					dtTmp = null;
					err = dbMgr.dbUpdate(out dtTmp);
					if (err != TzCommandError.NoError)
						return err;
					// The relinked row is appended to dt, so the output holds the new row plus any
					// row whose link changed.
					dt.Rows.Add(dtTmp.Rows[0]);
				}
				AddOutTable(dt);
			}
			else
			{
				if (!Access(TzAccessMethod.Change))
					return TzCommandError.NoAccessDenied;
				// The row being changed must be active and belong to this client; otherwise
				// NoReadPossible.
				dbMgr.Table = (Enum)TzTable.CostCenter;
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID;
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
				dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
				dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
				dtTmp = null;
				err = dbMgr.dbSelect(out dtTmp);
				if (err != TzCommandError.NoError)
					return err;
				if (dtTmp.Rows.Count != 1)
					return TzCommandError.NoReadPossible;
				if (switchToSelCostCenters)
				{
					err = SaveCostCenterMethod(costCenterRow.ID);
					if (err != TzCommandError.NoError)
						return err;
				}
				// Setting AccMethodFlag is refused with CostCenterMethodExist while any
				// CostCenterMethod row has MethodID equal to this ID.
				if (costCenterRow[TzCostCenterFilter.AccMethodFlag].BooleanValue)
				{
					int iCount = 0;
					dbMgr.Table = (Enum)TzTable.CostCenterMethod;
					dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterMethodFilter.MethodID;
					dbMgr.Criteria.Add(TzCostCenterMethodFilter.MethodID, TzSQLOperator.Equal, costCenterRow.ID);
					err = dbMgr.dbCount(out iCount);
					if (err != TzCommandError.NoError)
						return err;
					if (iCount > 0)
						return TzCommandError.CostCenterMethodExist;
				}
				dbMgr.DataRow = costCenterRow;
				dbMgr.SelFlt = dbMgr.SelFlt.All;
				dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
				// Only these columns are written on update. SrcClientID, SuperID, InactiveFlag and
				// SubTreeFlag from the input are left unchanged, so an update never moves a row in
				// the tree.
				dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzCostCenterFilter.Name | TzCostCenterFilter.Class
					| TzCostCenterFilter.Description | TzCostCenterFilter.AccMethodFlag | TzCostCenterFilter.UserID;
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
				dt = null;
				err = dbMgr.dbUpdate(out dt);
				if (err != TzCommandError.NoError)
					return err;
				AddOutTable(dt);
			}
			// Runs for both branches with the final ID; its error stops the command before the
			// CostCenters list is added.
			err = CheckIsInactiveCostCenter(costCenterRow.ID);
			if (err != TzCommandError.NoError)
				return err;
			err = GetAllCostCenters(costCenterRow.ID);
			return err;
		}

		/// <summary>
		/// Removes an active cost center by ID. The row that followed it in the chain is first
		/// relinked to its predecessor. The row, or its whole subtree when SubTreeFlag is set, is
		/// then removed, and the removed IDs are reported.
		/// </summary>
		internal TzCommandError bllDeleteCCTreeItem()
		{
			TzCommandError err = TzDataManager.CheckInputValues(this, (Enum)TzTable.CostCenter, 1, TzFilter.EmptyFilter | TzCostCenterFilter.ID);
			if (err != TzCommandError.NoError)
				return err;

			TzDBManager dbMgr = new TzDBManager(this, false);
			TzDataRow costCenterRow = new TzDataTable((Enum)TzTable.CostCenter, ds_in).Rows[0];
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
			dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			TzDataTable dt = null;
			err = dbMgr.dbSelect(out dt);
			if (err != TzCommandError.NoError)
				return err;
			if (dt.Rows.Count != 1)
				return TzCommandError.NoReadPossible;
			// The stored row replaces the input row, which only carried the ID, so SuperID and
			// SubTreeFlag come from the database.
			costCenterRow = dt.Rows[0];
			int currentSuperFilterID = costCenterRow[TzCostCenterFilter.SuperID].IntValue;
			bool isSubTree = costCenterRow[TzCostCenterFilter.SubTreeFlag].BooleanValue;
			List<int> li = new List<int>();

			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID;
			dbMgr.Criteria.Add(TzCostCenterFilter.SuperID, TzSQLOperator.Equal, costCenterRow.ID);
			dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			dt = null;
			err = dbMgr.dbSelect(out dt);
			if (err != TzCommandError.NoError)
				return err;
			// More than one row pointing at this one through SuperID returns CopyNotPossible
			// before anything is changed.
			if (dt.Rows.Count > 1)
				return TzCommandError.CopyNotPossible;
			else if (dt.Rows.Count == 1)
			{
				int id = dt.Rows[0].ID;
				dbMgr.Table = (Enum)TzTable.CostCenter;
				dbMgr.SelFlt = dbMgr.SelFlt.All;
				dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
				dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzCostCenterFilter.SuperID;
				// The follower takes over the deleted row's SuperID. In the chain 12←30←20,
				// deleting 30 sets row 20's SuperID to 12.
				dbMgr.DataRow[TzCostCenterFilter.SuperID].Value = currentSuperFilterID;
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, id);
				dt = null;
				err = dbMgr.dbUpdate(out dt);
				if (err != TzCommandError.NoError)
					return err;
				else
				{
					AddOutTable(dt.Rows[0].ExportToDataTable(), null, true);
				}
			}
			// Breadth-first walk over SrcClientID children. Each ID taken from the queue l is
			// collected into li, and its active children are fetched. Children with SubTreeFlag
			// are queued, and so collected later, while the others are collected directly, so li
			// ends up holding the row and all its active descendants.
			if (isSubTree)
			{
				List<int> l = new List<int>();
				l.Add(costCenterRow.ID);
				while (l.Count > 0)
				{
					int loopID = l[0];
					li.Add(loopID);
					l.RemoveAt(0);
					dbMgr.Table = (Enum)TzTable.CostCenter;
					dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCostCenterFilter.ID | TzCostCenterFilter.SubTreeFlag | TzCostCenterFilter.SrcClientID;
					dbMgr.Criteria.Add(TzCostCenterFilter.SrcClientID, TzSQLOperator.Equal, loopID);
					dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
					dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
					dt = null;
					err = dbMgr.dbSelect(out dt);
					if (err != TzCommandError.NoError)
						return err;

					foreach (TzDataRow row in dt.Rows)
					{
						isSubTree = row[TzCostCenterFilter.SubTreeFlag].BooleanValue;
						if (isSubTree)
							l.Add(row.ID);
						else
							li.Add(row.ID);
					}
				}
			}
			else
				li.Add(costCenterRow.ID);
			if (li.Count > 0)
			{
				// Remove CostCenter
				dt = new TzDataTable((Enum)TzTable.CostCenter);
				foreach (int id in li)
				{
					TzDataRow row = dt.NewRow();
					row.ID = id;
					dt.Rows.Add(row);
				}
				// Only the ID column is exported, and TzRemover removes those rows, writing its
				// results to ds_out.
				DataTable tableToDelete = dt.Export(TzFilter.EmptyFilter | TzCostCenterFilter.ID);
				err = new TzRemover(tableToDelete).Remove(this, ds_out);
				if (err != TzCommandError.NoError)
					return err;
				// The same ID table is then sent back renamed, so the caller can tell which rows
				// were removed.
				tableToDelete.TableName = "CostCenterRemoved";
				AddOutTable(tableToDelete, null, true);
			}
			return err;
		}

		/// <summary>
		/// Returns one active cost center of this client with InWorkFlag, its CostCenterMethod
		/// rows, and the list of the other cost centers. Because GetAllCostCenters runs first, the
		/// CostCenters table is added before the item and method tables.
		/// </summary>
		internal TzCommandError bllGetCCTreeItem()
		{
			TzCommandError err = TzDataManager.CheckInputValues(this, (Enum)TzTable.CostCenter, 1, TzFilter.EmptyFilter | TzCostCenterFilter.ID);
			if (err != TzCommandError.NoError)
				return err;

			TzDBManager dbMgr = new TzDBManager(this, false);
			TzDataRow costCenterRow = new TzDataTable((Enum)TzTable.CostCenter, ds_in).Rows[0];
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
			dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
			dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			TzDataTable dt = null;
			err = dbMgr.dbSelect(out dt);
			if (err != TzCommandError.NoError)
				return err;
			if (dt.Rows.Count != 1)
				return TzCommandError.NoReadPossible;

			dbMgr.Table = (Enum)TzTable.CostCenterMethod;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			// Methods are matched by CostCenterID and sorted by ListOrder, with MethodName and
			// ListOrder joined in.
			dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterMethodFrnFilter.MethodName | TzCostCenterMethodFrnFilter.ListOrder;
			dbMgr.Criteria.Add(TzCostCenterMethodFilter.CostCenterID, TzSQLOperator.Equal, costCenterRow.ID);
			dbMgr.Order.Add(TzCostCenterMethodFrnFilter.ListOrder);
			DataTable dtCCMethod = null;
			err = dbMgr.dbSelect(out dtCCMethod);
			if (err != TzCommandError.NoError)
				return err;

			err = GetAllCostCenters(costCenterRow.ID);
			if (err != TzCommandError.NoError)
				return err;

			AddOutTable(dt);
			AddOutTable(dtCCMethod, null, true);
			return err;
		}

		/// <summary>
		/// Lists the postings booked to one active cost center in the current FiscalYearID, with
		/// IboFlag false. Each posting gets split open amounts and a running balance.
		/// </summary>
		internal TzCommandError bllGetCCPostings()
		{
			TzCommandError err = TzDataManager.CheckInputValues(this, (Enum)TzTable.CostCenter, 1, TzFilter.EmptyFilter | TzCostCenterFilter.ID);
			if (err != TzCommandError.NoError)
				return err;

			TzDBManager dbMgr = new TzDBManager(this, false);
			TzDataRow costCenterRow = new TzDataTable((Enum)TzTable.CostCenter, ds_in).Rows[0];
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzCostCenterFrnFilter.InWorkFlag;
			dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, costCenterRow.ID);
			dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			TzDataTable dt = null;
			err = dbMgr.dbSelect(out dt);
			if (err != TzCommandError.NoError)
				return err;
			if (dt.Rows.Count != 1)
				return TzCommandError.NoReadPossible;

			dbMgr.Table = (Enum)TzTable.Posting;
			dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzPostingFilter.AmountNC | TzPostingFilter.AmountFlag | TzPostingFilter.debitFlag
				| TzPostingFilter.ID | TzPostingFilter.PostingDate | TzPostingFilter.VouchDate | TzPostingFilter.AcctSentenceID
				| TzPostingFilter.BuildSpecID | TzPostingFilter.DueDate | TzPostingFilter.Description | TzPostingFilter.OperType
				| TzPostingFilter.Text | TzPostingFilter.VatCode | TzPostingFilter.DiscountFlag | TzPostingFilter.Usage
				| TzPostingFilter.LngxType;
			dbMgr.FrnFlt = dbMgr.FrnFlt.Empty | TzPostingFrnFilter.PostingDate | TzPostingFrnFilter.CustomerName | TzPostingFrnFilter.CustomerType
				 | TzPostingFrnFilter.OperType | TzPostingFrnFilter.AcctName
				 | TzPostingFrnFilter.AcctNo | TzPostingFrnFilter.VATName | TzPostingFrnFilter.VATPercent | TzPostingFrnFilter.BuildSpecName
				 | TzPostingFrnFilter.BuildSpecNo | TzPostingFrnFilter.RestorePKClientID | TzPostingFrnFilter.CheckNo | TzPostingFrnFilter.PaidFlag
				 | TzPostingFrnFilter.RemindDate | TzPostingFrnFilter.PrintOffer | TzPostingFrnFilter.lCustomerTypeImg | TzPostingFrnFilter.AcctBgColor;
			dbMgr.Criteria.Add(TzPostingFrnFilter.ClientID, TzSQLOperator.Equal, ClientID);
			dbMgr.Criteria.Add(TzPostingFrnFilter.IboFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzPostingFrnFilter.FiscalYearID, TzSQLOperator.Equal, FiscalYearID);
			dbMgr.Criteria.Add(TzPostingFilter.CostCenterID, TzSQLOperator.Equal, costCenterRow.ID);
			// The running balance below follows this sort order: PostingDate first, then OperType.
			dbMgr.Order.Add(TzPostingFrnFilter.PostingDate);
			dbMgr.Order.Add(TzPostingFrnFilter.OperType);
			TzDataTable dtPost = null;
			err = dbMgr.dbSelect(out dtPost);
			if (err != TzCommandError.NoError)
				return err;
			// The balance starts at zero: debits add, credits subtract. The amount also goes into
			// OpenDebit or OpenCredit, with 0 in the other. Debit 100, credit 30 and debit 50 give
			// SaldoNC 100, 70 and 120.
			decimal currItemSignedAmount = new decimal(0);
			foreach (TzDataRow row in dtPost.Rows)
			{
				decimal currAmount = row[TzPostingFilter.AmountNC].DecimalValue;
				bool debitFlag = row[TzPostingFilter.debitFlag].BooleanValue;

				row[TzPostingFrnFilter.OpenDebit].Value = debitFlag ? currAmount : 0;
				row[TzPostingFrnFilter.OpenCredit].Value = debitFlag ?  0 : currAmount;

				if (debitFlag)
					currItemSignedAmount += currAmount;
				else
					currItemSignedAmount -= currAmount;

				row[TzPostingFrnFilter.SaldoNC].Value = currItemSignedAmount;
			}
			AddOutTable(dtPost);
			return err;
		}

		/// <summary>
		/// Adds a "CostCenters" table of this client's active rows that have neither SubTreeFlag
		/// nor InWorkFlag set, ordered by Name. A costCenterID of -1 excludes nothing; any other
		/// value leaves that row out.
		/// </summary>
		private TzCommandError GetAllCostCenters(int costCenterID)
		{
			TzCommandError err = TzCommandError.NoError;
			TzDBManager dbMgr = new TzDBManager(this, false);
			dbMgr.Table = (Enum)TzTable.CostCenter;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			if (costCenterID != -1)
				dbMgr.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.NotEqual, costCenterID);
			dbMgr.Criteria.Add(TzCostCenterFilter.SubTreeFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.InactiveFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFrnFilter.InWorkFlag, TzSQLOperator.Equal, false);
			dbMgr.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, ClientID);
			dbMgr.Order.Add(TzCostCenterFilter.Name);
			DataTable dt = null;
			err = dbMgr.dbSelect(out dt);
			if (err != TzCommandError.NoError)
				return err;
			dt.TableName = "CostCenters";
			AddOutTable(dt, null, true);
			return err;
		}
	}
}
