/*
 * Saves and deletes fiscal years for the current client, reading each request from ds_in and
 * stopping at the first result other than TzCommandError.OK. Saving an existing year runs a chain
 * of database checks on closing order, the year's place among the client's years, budgets,
 * invoices, existing documents, date order and the result account. Only then does it update the
 * row and set its result account. Deleting requires the chosen years to form one gap-free run at
 * the end of the client's years, removes them newest first and switches to the year just before
 * them. After a successful change, both methods notify each connected client that
 * FindClientsByClientGUID returns for this ClientGUID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using static JalraRex.TransactionCommon;
using IxtaVik;

namespace JalraRex
{
	public partial class TzNetClient
	{
		#region FISCAL YEARS
		/// <summary>
		/// Every date below is cut to its Date part, so time-of-day values never affect the range
		/// comparisons.
		/// </summary>
		internal TzCommandError bllSaveFY()
		{
			TzCommandError eRetVal = TzCommandError.OK;
			DataSet ids = ds_in;
			DataSet ods = ds_out;

			if ((eRetVal = CheckOnInputValues(ids, "FiscalYear", 1, new object[]{	"fiscalYearID",		typeof(int),
																					"name",				typeof(string), 24,			1,
																					"dateFrom",			typeof(DateTime),
																					"dateUntil",		typeof(DateTime),
																					"docdateFrom",		typeof(DateTime),
																					"docdateUntil",		typeof(DateTime),
																					"closedFlag",		typeof(bool),
																					"resultAccountFID",	typeof(int)})) != TzCommandError.OK) { return eRetVal; };

			// Only the first row of the FiscalYear table is read, whatever else the request holds.
			TzDataRow InRow = new TzDataRow(ids.Tables["FiscalYear"].Rows[0]);
			int FiscalYearID = InRow.PKey.IntValue;
			string Name = InRow[TzFiscalYearFilter.Name].StringTrimValue;
			DateTime DateFrom = InRow[TzFiscalYearFilter.DateFrom].DateTimeValue.Date;
			DateTime DateUntil = InRow[TzFiscalYearFilter.DateUntil].DateTimeValue.Date;
			DateTime DocDateFrom = InRow[TzFiscalYearFilter.DocDateFrom].DateTimeValue.Date;
			DateTime DocDateUntil = InRow[TzFiscalYearFilter.DocDateUntil].DateTimeValue.Date;
			Boolean IsClosed = InRow[TzFiscalYearFilter.ClosedFlag].BooleanValue;
			int ResultAccountFID = InRow[TzFiscalYearFilter.ResultAccountFID].IntValue;

			TzDBManager dbMgr = new TzDBManager(this, TzTable.FiscalYears);

			// A new year (key -1) goes through the fiscal years' import, which appends a year that
			// continues the last one with its balances carried forward.
			if (FiscalYearID == -1)
			{
				// The new row is stamped with the calling client's id before import, so the year
				// is owned by that client.
				InRow[TzFiscalYearFilter.ClientFID].Value = ClientID;
				if ((eRetVal = new TzDataManager(this, true).ImportLocalRow(InRow)) != TzCommandError.OK)
				{
					return eRetVal;
				}
				AddOutTable(InRow.ExportToDataTable());
				foreach (INetClient client in Server2.FindClientsByClientGUID(ClientGUID))
				{
					client.SendGlobalClients(this);
				}
				return eRetVal;
			}

			DataTable tbl = null;

			// Loads the stored year by key restricted to this client, so a key belonging to
			// another client ends in e_SelectFailed.
			dbMgr.Reset();
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzFiscalYearFilter.ID,TzSQLOperator.Equal,FiscalYearID);
			dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);

			if ((eRetVal = dbMgr.dbSelect(out tbl)) != TzCommandError.OK)
			{
				return eRetVal;
			}
			if (tbl.Rows.Count == 0)
			{
				return TzCommandError.e_SelectFailed;
			}

			DataTable fyTmp = null;
			TzDataRow fyOld = new TzDataRow(tbl.Rows[0]);
			// Closing is refused while any older year of the client is still open, so years close
			// from the oldest forward: with years A then B both open, closing B fails until A is
			// closed.
			if (IsClosed && !fyOld[TzFiscalYearFilter.ClosedFlag].BooleanValue)
			{
				dbMgr.Reset();
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzFiscalYearFilter.ClosedFlag;
				dbMgr.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.LessThan, fyOld[TzFiscalYearFilter.DateFrom].DateTimeValue);
				dbMgr.Criteria.Add(TzFiscalYearFilter.ClosedFlag, TzSQLOperator.Equal, false);
				dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
				if ((eRetVal = dbMgr.dbSelect(out fyTmp)) != TzCommandError.OK)
				{
					return eRetVal;
				}
				if (fyTmp != null && fyTmp.Rows.Count > 0)
				{
					return TzCommandError.ChangeClosedFlag_closedFYIsNoLatest;
				}
			}
			else if (!IsClosed && fyOld[TzFiscalYearFilter.ClosedFlag].BooleanValue)
			{
				dbMgr.Reset();
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzFiscalYearFilter.ClosedFlag;
				dbMgr.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.GreaterThan, fyOld[TzFiscalYearFilter.DateFrom].DateTimeValue);
				dbMgr.Criteria.Add(TzFiscalYearFilter.ClosedFlag, TzSQLOperator.Equal, true);
				dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
				if ((eRetVal = dbMgr.dbSelect(out fyTmp)) != TzCommandError.OK)
				{
					return eRetVal;
				}
				if (fyTmp != null && fyTmp.Rows.Count > 0)
				{
					return TzCommandError.ChangeClosedFlag_newerClosedFY;
				}
			}

			// Loads all of the client's years ordered by start date, so row 0 is the oldest year
			// and the last row the newest.
			fyTmp = null;
			dbMgr.Reset();
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
			dbMgr.Order.Add(TzFiscalYearFilter.DateFrom);
			if ((eRetVal = dbMgr.dbSelect(out fyTmp)) != TzCommandError.OK)
			{
				return eRetVal;
			}

			int count = 0;
			// Counts budget rows for this year; the count is used only to block date changes.
			dbMgr.Table = TzTable.Budget;
			dbMgr.Criteria.Add(TzBudgetFilter.FiscalYearID, TzSQLOperator.Equal, FiscalYearID);

			if ((eRetVal = dbMgr.dbCount(out count)) != TzCommandError.OK)
			{
				return eRetVal;
			}

			if (fyTmp.Rows.Count == 0)
			{
				return TzCommandError.e_SelectFailed;
			}

			// A start date may change only on the oldest year and an end date only on the newest,
			// so the boundaries between neighbouring years stay as stored.
			if (FiscalYearID != (int)fyTmp.Rows[0]["fiscalYearID"] && DateFrom != (DateTime)tbl.Rows[0]["dateFrom"])
			{
				return TzCommandError.Dates_StartDateContainedInOldFirstIsNotAllowed;
			}
			if ((int)fyTmp.Rows[fyTmp.Rows.Count - 1]["fiscalYearID"] != FiscalYearID && DateUntil != (DateTime)tbl.Rows[0]["dateUntil"])
			{
				return TzCommandError.Dates_EndDateContainedInOldLastIsNotAllowed;
			}
			// Any change to either date is refused while budgets exist for the year.
			if (DateUntil != (DateTime)tbl.Rows[0]["dateUntil"] || DateFrom != (DateTime)tbl.Rows[0]["dateFrom"])
			{
				if (count > 0)
				{
					return TzCommandError.Dates_existingBudgetOnFY;
				}
			}

			// Moving the oldest start earlier is refused if invoices fall strictly between the new
			// and the old start: an old start on the 1st, a new start ten days before it, and an
			// invoice dated the 27th of the prior month block the save.
			if (fyOld[TzFiscalYearFilter.DateFrom].DateValue > DateFrom)
			{
				int invoices = 0;
				dbMgr.Table = TzTable.Invoices;
				dbMgr.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThan, fyOld[TzFiscalYearFilter.DateFrom].DateValue);
				dbMgr.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterThan, DateFrom);
				dbMgr.Criteria.Add(TzInvoiceFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

				if ((eRetVal = dbMgr.dbCount(out invoices)) != TzCommandError.OK)
				{
					return eRetVal;
				}

				if (invoices > 0)
				{
					return TzCommandError.Dates_OldestFY_expandNotAllowed_existingInvoices;
				}
			}

			// The document range is clamped into the year's range: with a year from the 1st to the
			// 30th and a document range from the day before the 1st to the 30th, DocDateFrom
			// becomes the 1st.
			if (DateFrom > DocDateFrom)
			{
				DocDateFrom = DateFrom;
			}

			if (DateUntil < DocDateUntil)
			{
				DocDateUntil = DateUntil;
			}

			DataTable ExistingDateRange = null;
			// Fetches the date span of documents already booked in this year; the new year range
			// must still enclose that span.
			eRetVal = TransactionCommon.Transaction.dbSelectExistingDateRange(this, ref ExistingDateRange, FiscalYearID);

			if (eRetVal != TzCommandError.OK)
			{
				return eRetVal;
			}
			// When either bound comes back null, the enclosure check is skipped.
			if (!ExistingDateRange.Rows[0].IsNull("dateFrom") && !ExistingDateRange.Rows[0].IsNull("dateUntil")) 
			{
				if (DateFrom > (DateTime)ExistingDateRange.Rows[0]["dateFrom"]
					|| DateUntil < (DateTime)ExistingDateRange.Rows[0]["dateUntil"])
				{
					return TzCommandError.Dates_Contain_ExistingDocuments;
				}
			}

			// These order checks run after clamping, and an inverted document range returns the
			// same error code as an inverted year range.
			if (DateFrom > DateUntil)
			{
				return TzCommandError.FiscalYearStartDateBiggerThanEndDate;
			}

			if (DocDateFrom > DocDateUntil)
			{
				return TzCommandError.FiscalYearStartDateBiggerThanEndDate;
			}

			// -1 means no result account; any other id must name an existing account whose Type is
			// 2, or the save is refused.
			if (ResultAccountFID != -1)
			{
				TzDataTable accTbl = null;
				dbMgr.Table = TzTable.Accounts;
				dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzAccountFilter.Type;
				dbMgr.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal,ResultAccountFID);
				if ((eRetVal = dbMgr.dbSelect(out accTbl)) != TzCommandError.OK)
				{
					return eRetVal;
				}

				if (accTbl.Rows.Count == 0 || accTbl.Rows[0][TzAccountFilter.Type].IntValue != 2)
				{
					return TzCommandError.ResultAccountMustBeACostAccount;
				}
			}
			// The clamped dates are written back into InRow because the update below takes its
			// values from that row.
			InRow[TzFiscalYearFilter.DateFrom].Value = DateFrom;
			InRow[TzFiscalYearFilter.DateUntil].Value = DateUntil;
			InRow[TzFiscalYearFilter.DocDateFrom].Value = DocDateFrom;
			InRow[TzFiscalYearFilter.DocDateUntil].Value = DocDateUntil;
			InRow[TzFiscalYearFilter.ModifiedAt].Value = DateTime.Now;
			InRow[TzFiscalYearFilter.ModifiedBy].Value = UserID;
			TzDataTable outTable = null;
			dbMgr.DataRow = InRow;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.FrnFlt = dbMgr.FrnFlt.Empty
							| TzFiscalYearFrnFilter.ClientGUID
							| TzFiscalYearFrnFilter.ClientID;
			// resultAccountFID is not among the updated columns; it is stored separately through
			// SetResultAccount after the row update succeeds.
			dbMgr.UpdFlt = dbMgr.UpdFlt.Empty
							| TzFiscalYearFilter.Name
							| TzFiscalYearFilter.DateFrom
							| TzFiscalYearFilter.DateUntil
							| TzFiscalYearFilter.DocDateFrom
							| TzFiscalYearFilter.DocDateUntil
							| TzFiscalYearFilter.ClosedFlag
							| TzFiscalYearFilter.ModifiedAt
							| TzFiscalYearFilter.ModifiedBy;
			dbMgr.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, FiscalYearID);
			dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
			if ((eRetVal = dbMgr.dbUpdate(out outTable)) != TzCommandError.OK)
			{
				return eRetVal;
			}

			eRetVal = TzResultManager.SetResultAccount(dbMgr.DBInfo, FiscalYearID, ResultAccountFID);
			if (eRetVal != TzCommandError.OK)
			{
				return eRetVal;
			}

			AddOutTable(outTable);
			// Refreshes the cached fiscal years for this client with the updated row before the
			// other clients are notified.
			this.sqlHelper.ClientCache.GetData(clientGUID).RefreshFiscalYears(outTable);

			foreach (INetClient client in Server2.FindClientsByClientGUID(ClientGUID))
			{
				client.SendGlobalClients(this);
			}

			return eRetVal;
		}

		/// <summary>
		/// The years to delete come as a list of ids; every check must pass before anything is
		/// deleted, and any failure returns with nothing removed.
		/// </summary>
		internal TzCommandError bllDeleteFY()
		{
			TzCommandError eRetVal = TzCommandError.OK;
			DataSet ids = ds_in;
			DataSet ods = ds_out;
			string tableName = "FiscalYear";
			if ((eRetVal = CheckOnInputValues(ids, tableName, -1, new object[]{"fiscalYearID", typeof(int)})) != TzCommandError.OK) { return eRetVal; };

			// Each requested row is reloaded from the database, restricted to this client, so the
			// checks use stored dates and not values from the request.
			TzDataTable oldTbl = new TzDataTable(TzTable.FiscalYears, ids);

			if (oldTbl.Rows.Count == 0)
			{
				return TzCommandError.e_NoSelect;
			}

			TzDBManager dbMgr = new TzDBManager(this, false);

			// sort database entries
			List<TzDataRow> list = new List<TzDataRow>();
			foreach (TzDataRow row in oldTbl.Rows)
			{
				dbMgr.Table = TzTable.FiscalYears;
				dbMgr.SelFlt = dbMgr.SelFlt.All;
				dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
				dbMgr.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, row.ID);

				TzDataTable tbl = null;
				if ((eRetVal = dbMgr.dbSelect(out tbl)) != TzCommandError.OK)
				{
					return eRetVal;
				}

				if (tbl.Rows.Count == 0)
				{
					return TzCommandError.e_SelectFailed;
				}

				list.Add(tbl.Rows[0]);
			}

			// The consecutive check below treats list[0] as the earliest year, so it depends on
			// this order.
			list.Sort(new FYSorter());

			// FY must be consecutive
			DateTime dateFrom = list[0][TzFiscalYearFilter.DateFrom].DateValue;
			// dateEnd is the day after a year's end; the next year in the list must start exactly
			// then. A year ending on the 31st must be followed by one starting on the 1st, or the
			// delete fails.
			DateTime dateEnd = list[0][TzFiscalYearFilter.DateUntil].DateValue.AddDays(1);

			for (int i = 1; i < list.Count; i++)
			{
				TzDataRow row = list[i];
				if (row[TzFiscalYearFilter.DateFrom].DateValue != dateEnd)
				{
					return TzCommandError.Dates_DeleteFY_notConsecutive;
				}
				dateEnd = row[TzFiscalYearFilter.DateUntil].DateValue.AddDays(1);
			}

			// delete only if there are no newer FYs
			dbMgr.Table = TzTable.FiscalYears;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
			// After the loop dateEnd is the day after the last selected year ends, so any year
			// starting then or later blocks the delete.
			dbMgr.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.GreaterEqual, dateEnd);

			TzDataTable delFirst = null;
			if ((eRetVal = dbMgr.dbSelect(out delFirst)) != TzCommandError.OK)
			{
				return eRetVal;
			}
			if (delFirst.Rows.Count > 0)
			{
				return TzCommandError.Dates_deleteFY_notAllowed;
			}

			// find the previous FY to switch to
			dbMgr.Table = TzTable.FiscalYears;
			dbMgr.SelFlt = dbMgr.SelFlt.All;
			dbMgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, ClientID);
			// The descending order puts the nearest older year first; if no older year exists, the
			// delete is refused because none would remain to switch to.
			dbMgr.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.LessThan, dateFrom);
			dbMgr.Order.Add(TzFiscalYearFilter.DateFrom, SortOrder.Descending);

			TzDataTable selNew = null;
			if ((eRetVal = dbMgr.dbSelect(out selNew)) != TzCommandError.OK)
			{
				return eRetVal;
			}

			if (selNew.Rows.Count == 0)
			{
				return TzCommandError.Dates_DeleteFY_onlyFYIsInvalid;
			}

			int fiscalID = selNew.Rows[0].ID;

			List<int> listDelete = new List<int>();
			// Ids are collected in reverse order, so the newest year is deleted first.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				listDelete.Add(list[i][TzFiscalYearFilter.ID].IntValue);
			}

			eRetVal = DeleteFiscalYear(listDelete);
			if (eRetVal != TzCommandError.OK)
			{
				return eRetVal;
			}

			// The client switches to the nearest remaining year only after the deletion succeeds.
			eRetVal = SetGlobalFiscalYear(fiscalID, DateTime.MinValue);
			if (eRetVal != TzCommandError.OK)
			{
				return eRetVal;
			}

			foreach (INetClient client in Server2.FindClientsByClientGUID(ClientGUID))
			{
				client.SendGlobalClients(this);
			}

			return eRetVal;
		}
		#endregion
	}
}
