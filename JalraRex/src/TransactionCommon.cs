using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Base of the ledger's command handlers (OnAT, OnBudget), with the posting queries they and
    /// the reports share.
    /// </summary>
    internal class TransactionCommon : SQLTransaction
    {
        /// <summary>Localization string IDs of the texts the handlers put into their lists.</summary>
        protected const int balanceCFstringID = TzNetClient.balanceCFstringID;
        protected const int positngStringID = TzNetClient.positngStringID;
        protected const int hiddenStringID = TzNetClient.hiddenStringID;

        internal static class Posting
        {
            /// <summary>
            /// Which of the accounts have postings (as account or VAT account) in the fiscal years
            /// listed in fiscalYears ("3,2"; empty: any year), leaving out deleted transactions: dt
            /// gets one row per account (accountID, isEmpty) and isUsed tells whether any has.
            /// </summary>
            internal static TzCommandError dbIsAccountsUsedInPostings(TzNetClient TZ_CI, ref DataTable dt, ref bool isUsed, IList accountIDs, string fiscalYears)
            {
                dt = new DataTable("Account");
                dt.Columns.Add("accountID", typeof(int));
                dt.Columns.Add("isEmpty", typeof(bool));
                isUsed = false;
                List<int> accounts = accountIDs == null ? new List<int>() : accountIDs.Cast<object>().Select(Convert.ToInt32).Distinct().ToList();
                if (accounts.Count == 0)
                    return TzCommandError.OK;

                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                List<string> accountParams = new List<string>();
                foreach (int account in accounts)
                {
                    accountParams.Add("@account" + accountParams.Count);
                    dbm.CommandParameters.AddWithValue(accountParams[accountParams.Count - 1], account);
                }
                List<string> yearParams = new List<string>();
                foreach (string year in (fiscalYears ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    yearParams.Add("@fiscalYear" + yearParams.Count);
                    dbm.CommandParameters.AddWithValue(yearParams[yearParams.Count - 1], int.Parse(year.Trim()));
                }
                string ids = string.Join(", ", accountParams);
                dbm.CommandText = "SELECT DISTINCT Account.accountID FROM Account JOIN Posting ON Posting.accountFID = Account.accountID OR Posting.vatAccountFID = Account.accountID " +
                    "JOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID WHERE [Transaction].isDeleted = 0 AND Account.accountID IN (" + ids + ")" +
                    (yearParams.Count == 0 ? string.Empty : " AND [Transaction].fiscalYearFID IN (" + string.Join(", ", yearParams) + ")");
                DataTable used;
                TzCommandError err = dbm.dbFill("UsedAccounts", out used);
                if (err != TzCommandError.OK)
                    return err;
                HashSet<int> usedIDs = new HashSet<int>(used.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
                foreach (int account in accounts)
                    dt.Rows.Add(account, !usedIDs.Contains(account));
                isUsed = usedIDs.Count > 0;
                return err;
            }
        }

        internal static class Transaction
        {
            /// <summary>
            /// The first and last document date of the fiscal year's transactions that are not
            /// deleted: dt gets one row (dateFrom, dateUntil), both NULL when there are none.
            /// </summary>
            internal static TzCommandError dbSelectExistingDateRange(TzNetClient TZ_CI, ref DataTable dt, int fiscalYearID)
            {
                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                string docDate = "[" + TzDataColumn.Get(TzTransactionFilter.DocDate).Name + "]";
                dbm.CommandText = "SELECT MIN(" + docDate + ") AS dateFrom, MAX(" + docDate + ") AS dateUntil FROM [Transaction] WHERE ["
                    + TzDataColumn.Get(TzTransactionFilter.FiscalYearFID).Name + "] = @fiscalYearID AND ["
                    + TzDataColumn.Get(TzTransactionFilter.IsDeleted).Name + "] = 0";
                dbm.CommandParameters.AddWithValue("@fiscalYearID", fiscalYearID);
                return dbm.dbFill("ExistingDateRange", out dt);
            }
        }
    }
}
