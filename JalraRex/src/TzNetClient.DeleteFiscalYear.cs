/*
 * Deletes one or more fiscal years and everything tied to them for the current client. It works
 * through a single TzDBManager, setting its table, filter and criteria for each step before
 * running a select, delete or update. Child and linked rows go first and the fiscal year rows go
 * last. Each step returns its error at once, so later steps do not run. After the database work,
 * the fiscal year rows read at the start are passed to TzRemover, and the client cache drops the
 * deleted years.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {

        /// <summary>
        /// Takes the IDs of the fiscal years to delete and returns TzCommandError.None when every
        /// step succeeds, or the first error returned by the database manager.
        /// </summary>
        private TzCommandError DeleteFiscalYear(List<int> fiscalYears)
        {
            // Holds the matching fiscal year rows as they were before any deletion, so TzRemover
            // can still use them after those rows are gone.
            DataTable selection;

            TzCommandError ce = TzCommandError.None;

            // This one manager is reused for every query below, and each step sets its table and
            // criteria again before it runs.
            TzDBManager dbm = new TzDBManager(this);

            dbm.Table = TzTable.FiscalYear;
            // Only the fiscal year ID column is selected, and the criteria below limit the result
            // to years that belong to this client.
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FiscalYearID;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzFiscalYearFrnFilter.Client;
            dbm.Criteria.Add(TzFiscalYearFilter.Client, TzSQLOperator.Equal, clientID);
            dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.In, fiscalYears);
            // This select must run before the FiscalYear delete near the end, or the selection
            // would be empty.
            ce = dbm.dbSelect(out selection);
            if (ce != TzCommandError.None) return ce;

            // Delete Balances

            dbm.Table = TzTable.InvoiceBalance;
            dbm.Criteria.Add(TzInvoiceBalanceFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            // Uses OR so that a balance is removed when the fiscal year it belongs to or the
            // fiscal year it was paid in is one of the listed years.
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbm.Criteria.Add(TzInvoiceBalanceFilter.FiscalYearPaid, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Delete reminders

            dbm.Table = TzTable.ReminderDetail;
            dbm.Criteria.Add(TzReminderDetailFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Delete recurrents

            dbm.Table = TzTable.RecurrentPosting;
            dbm.SelFlt = dbm.SelFlt.Empty | TzRecurrentPostingFilter.ID;
            dbm.Criteria.Add(TzRecurrentPostingFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            // Collects the distinct IDs of recurrent postings in these years, because the
            // recurrent transaction and category rows below are matched by that ID rather than by
            // fiscal year.
            ce = dbm.dbSelectDistinct(out TzDataTable iddel);
            if (ce != TzCommandError.None) return ce;

            // When no recurrent postings exist, all three ID-based deletes are skipped.
            if (iddel.Rows.Count > 0)
            {
                List<Guid> bel = new List<Guid>();

                foreach (TzDataRow r in iddel.Rows)
                {
                    bel.Add(r[TzRecurrentPostingFilter.ID].GuidValue);
                }

                dbm.Table = TzTable.RecurrentTransaction;
                dbm.Criteria.Add(TzRecurrentTransactionFilter.RecurrentGuid, TzSQLOperator.In, bel);
                ce = dbm.dbDelete();
                if (ce != TzCommandError.None) return ce;

                dbm.Table = TzTable.RecurrentPosting;
                dbm.Criteria.Add(TzRecurrentPostingFilter.ID, TzSQLOperator.In, bel);
                ce = dbm.dbDelete();
                if (ce != TzCommandError.None) return ce;

                // The category rows are matched through their recurrent link to the collected
                // posting IDs.
                dbm.Table = TzTable.RecurrentCategory;
                dbm.Criteria.Add(TzRecurrentTransactionLinkFilter.RecurrentGuid, TzSQLOperator.In, bel);
                ce = dbm.dbDelete();
                if (ce != TzCommandError.None) return ce;
            }

            // Delete Postings

            dbm.Table = TzTable.Invoice;
            dbm.Criteria.Add(TzInvoiceFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.Payment;
            dbm.Criteria.Add(TzPaymentFrnFilter.Fiscalyear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.PaymentRun;
            dbm.Criteria.Add(TzPaymentRunFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.Posting;
            dbm.Criteria.Add(TzPostingFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // This pass removes the remaining category rows that are linked directly to the fiscal
            // years rather than through a recurrent posting.
            dbm.Table = TzTable.RecurrentCategory;
            dbm.Criteria.Add(TzRecurrentTransactionLinkFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.BankLinkage;
            dbm.Criteria.Add(TzBankLinkFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Update CounterPart Flags

            TzDataTable counterparts;

            // The link rows are read before they are deleted so that the postings at both ends of
            // each link are still known afterwards.
            dbm.Table = TzTable.TransactionLink;
            dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionLinkFilter.GuidTrLeft | TzTransactionLinkFilter.GuidTrRight;
            dbm.Criteria.Add(TzTransactionLinkFrnFilter.FiscalYearLeft, TzSQLOperator.In, fiscalYears);
            // Uses OR so that a link is caught when either its left side or its right side lies in
            // a listed year.
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbm.Criteria.Add(TzTransactionLinkFrnFilter.FiscalYearRight, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbSelect(out counterparts);
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.TransactionLink;
            dbm.Criteria.Add(TzTransactionLinkFrnFilter.FiscalYearLeft, TzSQLOperator.In, fiscalYears);
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbm.Criteria.Add(TzTransactionLinkFrnFilter.FiscalYearRight, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            if (counterparts.Rows.Count > 0)
            {
                List<Guid> guids = new List<Guid>();

                foreach (TzDataRow r in counterparts.Rows)
                {
                    // Adds both ends of each link once; for example, the links (A,B) and (B,C)
                    // give the list [A,B,C].
                    if (!guids.Contains(r[TzTransactionLinkFilter.GuidTrLeft].GuidValue)) guids.Add(r[TzTransactionLinkFilter.GuidTrLeft].GuidValue);
                    if (!guids.Contains(r[TzTransactionLinkFilter.GuidTrRight].GuidValue)) guids.Add(r[TzTransactionLinkFilter.GuidTrRight].GuidValue);
                }

                dbm.Table = TzTable.Posting;
                // Only the counterpart flag is written, and it is set to false for every collected
                // posting. Postings in the deleted years are already gone, so in effect only their
                // partners in other years change.
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzPostingFilter.IsCounterpart;
                dbm.DataRow[TzPostingFilter.IsCounterpart].Value = false;
                dbm.Criteria.Add(TzPostingFilter.PostingGuid, TzSQLOperator.In, guids);
                ce = dbm.dbUpdate();
                if (ce != TzCommandError.None) return ce;
            }

            // Transactions are deleted only after the postings and links that refer to them have
            // been handled.
            dbm.Table = TzTable.Transaction;
            dbm.Criteria.Add(TzTransactionFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Delete Balances

            dbm.Table = TzTable.Balance;
            dbm.Criteria.Add(TzBalanceFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.BudgetPeriod;
            dbm.Criteria.Add(TzBudgetPeriodFrnFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.Budget;
            dbm.Criteria.Add(TzBudgetFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.NumberRange;
            dbm.Criteria.Add(TzNumRangeFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Delete Fiscalyear

            dbm.Table = TzTable.UserFiscalYear;
            // Per-user fiscal year entries are removed before the fiscal year rows they point to.
            dbm.Criteria.Add(TzUserFiscalYearFilter.FiscalYear, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            dbm.Table = TzTable.FiscalYear;
            dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.In, fiscalYears);
            ce = dbm.dbDelete();
            if (ce != TzCommandError.None) return ce;

            // Works from the rows selected at the start, since the fiscal year rows no longer
            // exist in the database.
            ce = new TzRemover(selection).Remove(this, ds_out);
            if (ce != TzCommandError.None) return ce;

            // The cache is updated only after every database step has succeeded.
            sqlHelper.ClientCache.GetData(clientGUID).DeleteFiscalYears(fiscalYears);

            return ce;

        }
    }
}
