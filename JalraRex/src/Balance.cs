using System;
using System.Collections;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Data-access helpers for the account balances: one Balance row per account and fiscal year
    /// holds the debit and credit totals (local and foreign currency) and the number of postings
    /// on each side. The saldo of an account is debit minus credit, plus the carried-forward
    /// result and, for asset and liability accounts, the opening balance.
    /// </summary>
    internal class Balance : SQLTransaction
    {
        #region Update

        /// <summary>
        /// Adds (incOrDec true) or takes back (false) an amount on the debit or credit side of
        /// the account's Balance rows in the given fiscal years (a list of IDs as
        /// TableRowsToList gives it).
        /// </summary>
        internal static TzCommandError dbUpdateBalance(TzNetClient TZ_CI, string fiscalYears, int accountFID, decimal amount, decimal fcAmount, bool isDebit, bool incOrDec)
        {
            if (ToIntList(fiscalYears).Count == 0)
                return TzCommandError.None;
            string side = isDebit ? "AmountDebit" : "AmountCredit";
            string sign = incOrDec ? "+" : "-";
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.CommandText = "UPDATE Balance SET " + side + " = " + side + " " + sign + " @amount, " + side + "FC = " + side + "FC " + sign + " @fcAmount"
                + " WHERE AccountFID = @accountFID AND FiscalYearFID IN (" + ParamList(dbm, "@fy", fiscalYears) + ")";
            dbm.CommandParameters.AddWithValue("@amount", Decimal.Round(amount, 2));
            dbm.CommandParameters.AddWithValue("@fcAmount", Decimal.Round(fcAmount, 2));
            dbm.CommandParameters.AddWithValue("@accountFID", accountFID);
            return dbm.dbExec();
        }

        /// <summary>
        /// Counts one posting more (incOrDec true) or less on the debit or credit side of the
        /// account's Balance rows in the given fiscal years.
        /// </summary>
        internal static TzCommandError dbUpdateNumberOfPostings(TzNetClient TZ_CI, string fiscalYears, int accountFID, bool isDebit, bool incOrDec)
        {
            if (ToIntList(fiscalYears).Count == 0)
                return TzCommandError.None;
            string column = isDebit ? "NumDebit" : "NumCredit";
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.CommandText = "UPDATE Balance SET " + column + " = " + column + (incOrDec ? " + 1" : " - 1")
                + " WHERE AccountFID = @accountFID AND FiscalYearFID IN (" + ParamList(dbm, "@fy", fiscalYears) + ")";
            dbm.CommandParameters.AddWithValue("@accountFID", accountFID);
            return dbm.dbExec();
        }

        #endregion

        #region Select

        /// <summary>
        /// The saldo of the listed accounts in a fiscal year: debit minus credit of their Balance
        /// rows with the carried-forward result, and the opening balance of asset (type 1) and
        /// liability (type 2) accounts. An account without a Balance row counts as zero.
        /// </summary>
        internal static TzCommandError CalculateBalanceByAccountListAndFiscalYearFID(TzNetClient TZ_CI, ref decimal balance, ref decimal balanceFC, string accountList, int fiscalYearFID)
        {
            balance = 0;
            balanceFC = 0;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            string accounts = ParamList(dbm, "@acc", accountList);
            if (accounts.Length == 0)
                return TzCommandError.None;

            dbm.CommandText = @"SELECT
                    ISNULL(SUM(ISNULL(AmountDebit, 0) - ISNULL(AmountCredit, 0) + ISNULL(ResultCFDebitAmount, 0) - ISNULL(ResultCFCreditAmount, 0)), 0) AS balance,
                    ISNULL(SUM(ISNULL(AmountDebitFC, 0) - ISNULL(AmountCreditFC, 0)), 0) AS balanceFC
                FROM Balance WHERE FiscalYearFID = @fiscalYearFID AND AccountFID IN (" + accounts + @")
                UNION ALL
                SELECT
                    ISNULL(SUM(CASE AccTypeFID WHEN 1 THEN StartingBalance WHEN 2 THEN -StartingBalance ELSE 0 END), 0),
                    ISNULL(SUM(CASE AccTypeFID WHEN 1 THEN StartingBalanceFC WHEN 2 THEN -StartingBalanceFC ELSE 0 END), 0)
                FROM Account WHERE AccountID IN (" + accounts + ")";
            dbm.CommandParameters.AddWithValue("@fiscalYearFID", fiscalYearFID);

            DataTable dt;
            TzCommandError err = dbm.dbFill("Balance", out dt);
            if (err != TzCommandError.None)
                return err;

            foreach (DataRow row in dt.Rows)
            {
                balance += Convert.ToDecimal(row[0]);
                balanceFC += Convert.ToDecimal(row[1]);
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// The saldo of a counter: the total over the accounts of its detail rows (rows without
        /// an account add nothing).
        /// </summary>
        internal static TzCommandError CalculateBalance(TzNetClient TZ_CI, ref decimal balance, ref decimal balanceFC, TzDataTable counterDetails, int fiscalYearFID)
        {
            string accounts = String.Empty;
            foreach (TzDataRow detail in counterDetails.Rows)
            {
                if (detail[TzCounterDetailFilter.AccountFID].IntValue > 0)
                    accounts += detail[TzCounterDetailFilter.AccountFID].IntValue + ", ";
            }
            return CalculateBalanceByAccountListAndFiscalYearFID(TZ_CI, ref balance, ref balanceFC, accounts, fiscalYearFID);
        }

        /// <summary>
        /// The net amount (debit minus credit) per account and calendar month of the registered
        /// postings between the dates, as rows accountFID, year, month, amount (sorted so).
        /// A posting's VAT amount counts on its VAT account, on the posting's side.
        /// </summary>
        internal static TzCommandError dbGetMonthlyAccountBalances(TzNetClient TZ_CI, ref DataTable dtBalance, string accountList, DateTime dateFrom, DateTime dateUntil)
        {
            dtBalance = new DataTable("MonthlyAccountBalance");
            dtBalance.Columns.Add("accountFID", typeof(int));
            dtBalance.Columns.Add("year", typeof(int));
            dtBalance.Columns.Add("month", typeof(int));
            dtBalance.Columns.Add("amount", typeof(decimal));
            dtBalance.PrimaryKey = new DataColumn[] { dtBalance.Columns["accountFID"], dtBalance.Columns["year"], dtBalance.Columns["month"] };

            ArrayList accounts = ToIntList(accountList);
            if (accounts.Count == 0)
                return TzCommandError.None;

            DataTable dtPostings;
            TzCommandError err = SelectPostings(TZ_CI, accounts, dateFrom.Date, dateUntil.Date, out dtPostings);
            if (err != TzCommandError.None)
                return err;

            foreach (DataRow row in dtPostings.Rows)
            {
                TzDataRow posting = new TzDataRow(row);
                DateTime date = posting[TzPostingFrnFilter.DocRegDate].DateValue;
                decimal sign = posting[TzPostingFilter.IsDebit].BooleanValue ? 1 : -1;
                int accountFID = posting[TzPostingFilter.AccountFID].IntValue;
                int vatAccountFID = posting[TzPostingFilter.VatAccountFID].IntValue;

                if (accounts.Contains(accountFID))
                    AddMonthAmount(dtBalance, accountFID, date, sign * posting[TzPostingFilter.Amount].DecimalValue);
                if (vatAccountFID > 0 && vatAccountFID != accountFID && accounts.Contains(vatAccountFID))
                    AddMonthAmount(dtBalance, vatAccountFID, date, sign * posting[TzPostingFilter.VatAmount].DecimalValue);
            }
            dtBalance.DefaultView.Sort = "accountFID, year, month";
            dtBalance = dtBalance.DefaultView.ToTable();
            return TzCommandError.None;
        }

        /// <summary>
        /// The registered postings of the client between the dates that touch one of the
        /// accounts (as account or as VAT account), closing postings and deleted transactions left out.
        /// </summary>
        internal static TzCommandError SelectPostings(IDBInfo TZ_CI, IList accounts, DateTime dateFrom, DateTime dateUntil, out DataTable dtPostings)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.Posting;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.Amount | TzPostingFilter.FcAmount | TzPostingFilter.IsDebit |
                         TzPostingFilter.AccountFID | TzPostingFilter.VatAccountFID | TzPostingFilter.VatAmount |
                         TzPostingFilter.VatFcAmount | TzPostingFilter.PostingTypeFID;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.DocRegDate;
            dbm.Criteria.BeginGroup();
            dbm.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.IN, accounts, true);
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
            dbm.Criteria.Add(TzPostingFilter.VatAccountFID, TzSQLOperator.IN, accounts, true);
            dbm.Criteria.EndGroup();
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
            dbm.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.GTE, dateFrom);
            dbm.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.LTE, dateUntil);
            dbm.Criteria.Add(TzPostingFrnFilter.IsRegistered, TzSQLOperator.E, true);
            // A deleted transaction (DeleteTransaction keeps it marked, its balances taken back) counts no more.
            dbm.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.E, false);
            dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.NE, (int)TzPostingType.ClosingPosting, true);
            return dbm.dbSelect(out dtPostings);
        }

        private static void AddMonthAmount(DataTable dtBalance, int accountFID, DateTime date, decimal amount)
        {
            DataRow row = dtBalance.Rows.Find(new object[] { accountFID, date.Year, date.Month });
            if (row == null)
                dtBalance.Rows.Add(accountFID, date.Year, date.Month, amount);
            else
                row["amount"] = (decimal)row["amount"] + amount;
        }

        #endregion

        #region Helpers

        /// <summary>The IDs of a comma-separated list ("1, 2, 3"); other items are skipped.</summary>
        internal static ArrayList ToIntList(string list)
        {
            ArrayList ids = new ArrayList();
            foreach (string item in (list ?? String.Empty).Split(','))
            {
                int id;
                if (Int32.TryParse(item.Trim(), out id) && !ids.Contains(id))
                    ids.Add(id);
            }
            return ids;
        }

        /// <summary>
        /// Adds one int parameter per ID of the list and gives their names joined for an IN
        /// clause (empty for an empty list).
        /// </summary>
        private static string ParamList(TzDBManager dbm, string prefix, string list)
        {
            ArrayList ids = ToIntList(list);
            string[] names = new string[ids.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = prefix + i;
                dbm.CommandParameters.AddWithValue(names[i], ids[i]);
            }
            return String.Join(", ", names);
        }

        #endregion
    }
}
