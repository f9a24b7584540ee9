/*
 * Command handlers that read input tables from TZ_CI, query the database through TzDBManager and
 * return either an error code or output tables added to TZ_CI. GetAccountExtension adds
 * previous-year balances and budget totals to the current client's accounts.
 * CreateTransactionByReport loads a transaction template, computes a VAT report, groups its used
 * VAT details by vatGroupFID and passes each group to AddPosting, which merges report amounts into
 * per-account postings. A balancing counterpart posting is then inserted first. GetCOAGrid
 * collects the chart-of-accounts tree, fiscal years, budget sets and search reports into the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	partial class OnAT : TransactionCommon
    {
        #region Account on Transaction
        /// <summary>
        /// Runs four selects in order: current-year accounts, previous-year accounts, the current
        /// fiscal year's budget set, and that set's budget periods. Any non-OK result is returned
        /// at once and no table is output.
        /// </summary>
        internal static TzCommandError GetAccountExtension(TzNetClient TZ_CI)
		{
			// Find All Accounts regarding client and FiscalYear
			TzCommandError errJ = TzCommandError.eCmdOk;

			TzDBManager db = new TzDBManager(TZ_CI);
			DataTable dtAccount = null;
			// current fiscal year
			db.Table = TzTable.Accounts;
			db.SelFlt = db.SelFlt.All;
			db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance | TzAccountFrnFilter.Movement | TzAccountFrnFilter.BudgetSet | TzAccountFrnFilter.AccBudgetSetID;
			db.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			db.SetParam(TzFieldParam.ActiveFiscalYear, TZ_CI.FiscalYearID);

			errJ = db.dbSelect(out dtAccount);
			if (errJ != TzCommandError.eCmdOk)
				return errJ;

			//previous fiscal year
			DataTable dtAccountPrev = null;
			db.Table = TzTable.Accounts;
			db.SelFlt = db.SelFlt.All;
			db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance | TzAccountFrnFilter.Movement;
			db.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			db.SetParam(TzFieldParam.ActiveFiscalYear, TZ_CI.PreviousFiscalYearID);

			errJ = db.dbSelect(out dtAccountPrev);
			if (errJ != TzCommandError.eCmdOk)
				return errJ;
			//budget list regarding the current fiscal year
			TzDataTable dtFiscalYear = null;
			db.Table = TzTable.FiscalYears;
			db.SelFlt = db.SelFlt.Empty | TzFiscalYearFilter.BudgetSet;
			db.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
			errJ = db.dbSelect(out dtFiscalYear);
			if (errJ != TzCommandError.eCmdOk)
				return errJ;

			DataTable dtBudgetPeriod = null;
			db.Table = TzTable.BudgetPeriods;
			db.SelFlt = db.SelFlt.Empty | TzBudgetPeriodFilter.AmountNo | TzBudgetPeriodFilter.Amount;
			// Reads the first fiscal-year row without a row check, so the query for
			// TZ_CI.FiscalYearID must return a row.
			db.Criteria.Add(TzBudgetPeriodFilter.SetFID, TzSQLOperator.Equal, dtFiscalYear.Rows[0][TzFiscalYearFilter.BudgetSet].Value);
			errJ = db.dbSelect(out dtBudgetPeriod);
			if (errJ != TzCommandError.eCmdOk)
				return errJ;
			// has to do here because of diffrent tables (OnATProcessingType)
			dtAccount.Columns.Add("prevBalance", typeof(decimal));
            dtAccount.Columns.Add("budget", typeof(decimal));
            foreach (DataRow row in dtAccount.Rows)
			{
				// The flag stays true only when the stored flag is true and the client lacks Add
				// access on the fiscal-year area. Clients with that access see balances for every
				// account.
				row["noAccBalance"] = (bool)row["noAccBalance"] && !TZ_CI.Access(TzAccessArea.FiscalYear, TzAccessMethod.Add);

				// Defaults to zero so accounts without a previous-year row or budget periods show
				// 0 instead of DBNull.
				row["prevBalance"] = 0;
				row["budget"] = 0;

				if ((bool)row["noAccBalance"] == false)
				{
                    int accountID = (int)row["accountID"];

                    DataRow[] prevRow = dtAccountPrev.Select($"accountID = {accountID}");

                    // Only the first matching previous-year row is used.
                    if (prevRow.Length > 0)
					{
						row["prevBalance"] = prevRow[0]["balance"];
                    }

                    DataRow[] budgetRows = dtBudgetPeriod.Select($"accountFID = {accountID}");

					foreach (DataRow budgetRow in budgetRows)
					{
						// Sums the amounts of all budget periods for this account. For example,
						// periods of 100, 250 and -50 give a budget of 300.
						row["budget"] = (decimal)row["budget"] + (decimal)budgetRow["amount"];
					}
				}
				else
				{
					// Hidden accounts also lose their balance; prevBalance and budget keep the
					// zeros set above.
					row["balance"] = 0;
				}
			}

			TZ_CI.AddOutTable(dtAccount, null, true);
			return TzCommandError.eCmdOk;
		}
		#endregion

		#region Create Transaction by VAT Report
		internal static TzCommandError CreateTransactionByReport(TzNetClient TZ_CI)
		{
			// Requires the Settings input with reportID, transactionTypeFID and
			// transactionEditorTypeFID of the listed types before any of them is cast below.
			TzCommandError err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
			   "reportID"   , "System.Guid"
			   , "transactionTypeFID"  , "System.Int32"
			   , "transactionEditorTypeFID"  , "System.Int32"
			);
			if (err != TzCommandError.eCmdOk)
				return err;

			Guid reportID = (Guid)TZ_CI.ds_in.Tables["Settings"].Rows[0]["reportID"];
			int trTypeFID = (int)TZ_CI.ds_in.Tables["Settings"].Rows[0]["transactionTypeFID"];
			int edType = (int)TZ_CI.ds_in.Tables["Settings"].Rows[0]["transactionEditorTypeFID"];

			// Get template 
			TzDataRow prms = new TzDataRow(TzTable.Transactions);
			prms[TzTransactionFilter.TransactionTypeFID].Value = trTypeFID;
			prms[TzTransactionFrnFilter.EditorTypeFID].Value = edType;
			prms[TzTransactionFrnFilter.OnATReportFID].Value = reportID;

			// GetTransaction fills the Transaction and Posting tables of ds_out, which are edited
			// in place from here on.
			err = GetTransaction(TZ_CI, prms);
			if (err != TzCommandError.eCmdOk)
				return err;

			DataTable dtTransaction = TZ_CI.ds_out.Tables["Transaction"];
			DataTable dtPostings = TZ_CI.ds_out.Tables["Posting"];

			// OnAT Report
			DataTable dtReport = null;
			TzDBManager db = new TzDBManager(TZ_CI);
			db.Table = TzTable.Reports;
			db.SelFlt = db.SelFlt.All;
			db.FrnFlt = db.FrnFlt.All;
			db.Criteria.Add(TzReportFilter.ID, TzSQLOperator.Equal, reportID);
			// The report must be a VAT report of the current client; otherwise eOnATReportNotFound
			// is returned.
			db.Criteria.Add(TzReportFilter.Type, TzSQLOperator.Equal, TzReportType.VATReport);
			db.Criteria.Add(TzReportFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			err = db.dbSelect(out dtReport);
			if (err != TzCommandError.eCmdOk)
				return err;

			if (dtReport == null || dtReport.Rows.Count < 1)
				return TzCommandError.eOnATReportNotFound;

			// Builds the report object from its stored type and loads its settings. GetFilter and
			// then GetDataMember compute its data, whose first row AddPosting reads by group code.
			TzReportBase pReport = TzReportsManager.GetReportByType((TzReportType)(int)dtReport.Rows[0]["reportType"]);
			pReport.RefreshFromTable(dtReport);

			err = pReport.GetFilter(TZ_CI, null);
			if (err != TzCommandError.eCmdOk)
				return err;

			err = pReport.GetDataMember(TZ_CI);
			if (err != TzCommandError.eCmdOk)
				return err;

			// VAT Report Details
			// Collect all VAT Details
			DataTable dtVATGroupDetail = null;
			db.Table = TzTable.VATGroupDetails;
			db.SelFlt = db.SelFlt.All;
			db.FrnFlt = db.FrnFlt.Empty | TzVATGroupDetailFrnFilter.VATCoefficient | TzVATGroupDetailFrnFilter.PercentageOfTax | TzVATGroupDetailFrnFilter.GroupCode | TzVATGroupDetailFrnFilter.VATDetailUsed | TzVATGroupDetailFrnFilter.VATValue | TzVATGroupDetailFrnFilter.vatGroupType;
			// Only details marked as used are read, and both the detail period and the group
			// period must equal the current VAT period.
			db.Criteria.Add(TzVATGroupDetailFrnFilter.VATDetailUsed, TzSQLOperator.Equal, true);
			db.Criteria.Add(TzVATGroupDetailFrnFilter.VATPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID);
			db.Criteria.Add(TzVATGroupDetailFrnFilter.VATGroupPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID);

			// Sort by GroupFID
			db.Order.Add(TzVATGroupDetailFrnFilter.vatGroupType);
			err = db.dbSelect(out dtVATGroupDetail);
			if (err != TzCommandError.eCmdOk)
				return err;

			//add to doc date the "To date" of the notax pNotax Report
			dtTransaction.Rows[0]["docDate"] = (DateTime)pReport.ReportFilter.Rows[0]["dateUntil"];

			db.Table = TzTable.ReportTransactions;
			db.Criteria.Add(TzReportTransactionFilter.ReportFID, TzSQLOperator.Equal, reportID);
			// If ReportTransactions already has any row for this report, the command stops with
			// eOnATReportAlreadyProcessed. The template in ds_out has already been filled by that
			// point.
			err = db.dbCount(out int onATCount);
			if (err != TzCommandError.eCmdOk)
				return err;

			if (onATCount > 0)
				return TzCommandError.eOnATReportAlreadyProcessed;



			// Stays null until a group yields a nonzero amount. A null total at the end returns
			// eOnATNoVAT.
			Nullable<decimal> totalAmount = null;
			// Groups with same account
			List<List<DataRow>> tradePartner = new List<List<DataRow>>();
			
			Guid actGroupFID = Guid.Empty;
			foreach (DataRow row in dtVATGroupDetail.Rows)
			{
				// Rows are collected per vatGroupFID, so rows of one group that are not adjacent
				// still share one list. The query is ordered by vatGroupType, not by vatGroupFID.
				actGroupFID = (Guid)row["vatGroupFID"];
				// Linear search keyed on the first row of each list, so groups keep the order in
				// which their vatGroupFID first appears.
				List<DataRow> partnerList = tradePartner.Find(l => (Guid)l[0]["vatGroupFID"] == actGroupFID);
				if (partnerList == null)
				{
					partnerList = new List<DataRow>();
					tradePartner.Add(partnerList);
				}
				partnerList.Add(row);
			}

			foreach (List<DataRow> groups in tradePartner)
			{
				// The first failing group aborts the command; postings added by earlier groups
				// remain in dtPostings.
				err = AddPosting(groups, pReport, ref totalAmount, dtPostings);
				if (err != TzCommandError.eCmdOk)
					return err;
			}

			// add a counterpart posting
			if (totalAmount != null)
			{
				// The counterpart goes to index 0 with accountFID -1 and carries the absolute
				// total. A positive total means the group postings were debit, so the counterpart
				// is credit. For example, a total of 1200 gives amount 1200 with isDebit false,
				// and a total of -1200 gives a debit.
				DataRow row = dtPostings.NewRow();
				dtPostings.Rows.InsertAt(row, 0);

				row["amount"] = Math.Abs((decimal)totalAmount);
				row["fcAmount"] = Math.Abs((decimal)totalAmount);
				row["accountFID"] = -1;
				row["isDebit"] = totalAmount < 0 ? true : false;
			}
			else
			{
				return TzCommandError.eOnATNoVAT;
			}
			// The result of AnalizeDefNumRange becomes the command result.
			return AnalizeDefNumRange(TZ_CI);
		}

		/// <summary>
		/// Every row of a group must name the same accountFID; otherwise eOnATReportAccountMismatch
		/// is returned. The last row's account code and currency are used for a new posting.
		/// </summary>
		private static TzCommandError AddPosting(List<DataRow> groups, TzReportBase report, ref Nullable<decimal> totalAmount, DataTable dtPostings)
		{
			int accountID = -1;
			int currencyFID = -1;
			string accountCode = string.Empty;

			foreach (DataRow group in groups)
			{
				if (accountID != -1 && accountID != (int)group["accountFID"])
					return TzCommandError.eOnATReportAccountMismatch;

				accountID = (int)group["accountFID"];
				accountCode = (string)group["accountCode"];
				currencyFID = (int)group["currencyFID"];
			}

			// A group whose account stays -1 adds nothing and still returns OK.
			if (accountID == -1)
				return TzCommandError.eCmdOk;

			decimal amount = 0;
			List<string> childColumnNames = new List<string>();
			foreach (DataRow group in groups)
			{
				// Each groupCode is summed only once per group, even when several detail rows
				// share it. A code with no matching DataMember column returns
				// eOnATReportColumnMissing.
				if (!childColumnNames.Contains(group["groupCode"].ToString()))
				{
					childColumnNames.Add(group["groupCode"].ToString());
					if (report.DataMember.Columns.Contains(group["groupCode"].ToString()))
					{
						amount += (decimal)report.DataMember.Rows[0][group["groupCode"].ToString()];
					}
					else
					{
						return TzCommandError.eOnATReportColumnMissing;
					}
				}
			}

			// A zero amount creates no posting and leaves totalAmount unchanged.
			if (amount != 0)
			{
				if (totalAmount == null)
					totalAmount = amount;
				else
					totalAmount += amount;

				//Get the dataRow from dtPosting for the actual accountFID
				DataRow[] pstRows = dtPostings.Select($"accountFID = {accountID}");
				DataRow pstRow = null;
				if (pstRows.Length > 0)
				{
					pstRow = pstRows[0];
					amount += ((bool)pstRow["isDebit"] ? 1 : -1) * (decimal)pstRow["amount"];
				}
				else
				{
					pstRow = dtPostings.NewRow();
					dtPostings.Rows.Add(pstRow);
					pstRow["accountFID"] = accountID;
					pstRow["accountCode"] = accountCode;
					pstRow["currencyFID"] = currencyFID;
				}
				pstRow["amount"] = Math.Abs(amount);
				pstRow["fcAmount"] = Math.Abs(amount);
				// A positive net amount means debit. Zero is also stored as debit.
				pstRow["isDebit"] = amount >= 0 ? true : false;
			}
			return TzCommandError.eCmdOk;
		}


        #endregion


        /// <summary>
        /// Rejects an input value of -1 for coaFID, coaViewFID or accAreaFID with
        /// eCOATreeViewNoTextID. It then gets the tree and account tables from the other
        /// GetCOAGrid, followed by fiscal years, budget sets and SQL search reports. The five
        /// tables are output only when every step succeeds.
        /// </summary>
        public static TzCommandError GetCOAGrid(TzNetClient TZ_CI)
        {
            TzCommandError err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "COATreeView", 1,
                "coaFID", "System.Int32",
                "coaViewFID", "System.Int32",
                "accAreaFID", "System.Int32"
                );

            if (err != TzCommandError.eCmdOk)
                return err;

            int coaFID = (int)TZ_CI.GetDataTableIn(TzTable.COATreeView).Rows[0]["coaFID"];
            int viewFID = (int)TZ_CI.GetDataTableIn(TzTable.COATreeView).Rows[0]["coaViewFID"];
            int accAreaFID = (int)TZ_CI.GetDataTableIn(TzTable.COATreeView).Rows[0]["accAreaFID"];

            if (coaFID == -1 || viewFID == -1 || accAreaFID == -1)
                return TzCommandError.eCOATreeViewNoTextID;

            DataTable TreeView = null;
            DataTable Account = null;
            err = GetCOAGrid(TZ_CI, coaFID, viewFID, accAreaFID, ref TreeView, ref Account);
            if (err != TzCommandError.eCmdOk)
                return err;

            TzDBManager db = new TzDBManager(TZ_CI);

            // Get all Fiscal Years
            DataTable AllFiscalYears;
            db.Table = TzTable.FiscalYears;
            db.SelFlt = db.SelFlt.All;
            db.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Fiscal years are ordered by strDateUntil.
            db.Order.Add(TzFiscalYearFilter.strDateUntil);
            err = db.dbSelect(out AllFiscalYears);
            if (err != TzCommandError.eCmdOk)
                return err;
            // Renaming keeps the fiscal-year and budget tables distinct by name in the output.
            AllFiscalYears.TableName = "AllFiscalYears";

            // Get all Budgets
            DataTable AllBudgets;
            db.Table = TzTable.Sets;
            db.SelFlt = db.SelFlt.All;
            db.Criteria.Add(TzBudgetFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            err = db.dbSelect(out AllBudgets);
            if (err != TzCommandError.eCmdOk)
                return err;
            AllBudgets.TableName = "AllBudgets";

            // Get Search Results
            DataTable AccountLists = null;
            // The manager is reset before SelectReportList builds its own query with it.
            db.Reset();
            err = TzReportsManager.SelectReportList(
                true
                , db
                , TzReportGroup.StandardSearch
                , new TzReportType[] { TzReportType.SqlSearch }
                , TZ_CI.ClientID
                , TZ_CI.FiscalYearID
                , TZ_CI.VatPeriodID
                , TZ_CI.RepLanguageID
                , TzReportHelper.GetNotAllowedGroups(TZ_CI)
                , TzReportHelper.GetNotAllowedTypes(TZ_CI)
                , ref AccountLists
            );

            if (err != TzCommandError.eCmdOk)
                return err;

            TZ_CI.AddOutTable(AllFiscalYears);
            TZ_CI.AddOutTable(AllBudgets);
            TZ_CI.AddOutTable(TreeView);
            TZ_CI.AddOutTable(Account);
            TZ_CI.AddOutTable(AccountLists);

            return TzCommandError.eCmdOk;
        }
    }
}
