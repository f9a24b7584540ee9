using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Rebuilds a client's Balance rows from its postings: for every account and fiscal year the
    /// debit and credit totals (local and foreign currency) and the number of postings on each
    /// side of the registered postings dated in that year. A posting's VAT amount counts on its
    /// VAT account, on the posting's side. The carried-forward result columns are left as they
    /// are.
    /// </summary>
    internal class TzBalanceRecalculator
    {
        private readonly IDBInfo TZ_CI;

        internal TzBalanceRecalculator(IDBInfo TZ_CI)
        {
            this.TZ_CI = TZ_CI;
        }

        /// <summary>The totals of one account in one fiscal year.</summary>
        private class Totals
        {
            internal decimal amountDebit, amountCredit, amountDebitFC, amountCreditFC;
            internal int numDebit, numCredit;

            internal bool SameAs(Totals other)
            {
                return amountDebit == other.amountDebit && amountCredit == other.amountCredit &&
                       amountDebitFC == other.amountDebitFC && amountCreditFC == other.amountCreditFC &&
                       numDebit == other.numDebit && numCredit == other.numCredit;
            }
        }

        /// <summary>
        /// Writes the totals computed from the postings wherever the stored Balance rows differ
        /// (a missing row is inserted). changed tells whether any row was written.
        /// </summary>
        internal TzCommandError UpdateClientBalance(int clientID, out bool changed)
        {
            changed = false;
            Dictionary<string, Totals> computed, stored;
            TzCommandError err = Load(clientID, out computed, out stored);
            if (err != TzCommandError.None)
                return err;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            foreach (KeyValuePair<string, Totals> pair in computed)
            {
                Totals old;
                bool exists = stored.TryGetValue(pair.Key, out old);
                if (exists && old.SameAs(pair.Value))
                    continue;

                string[] key = pair.Key.Split(':');
                Totals t = pair.Value;
                dbm.Reset();
                dbm.CommandText = exists
                    ? @"UPDATE Balance SET AmountDebit = @amountDebit, AmountCredit = @amountCredit, AmountDebitFC = @amountDebitFC,
                            AmountCreditFC = @amountCreditFC, NumDebit = @numDebit, NumCredit = @numCredit
                        WHERE AccountFID = @accountFID AND FiscalYearFID = @fiscalYearFID"
                    : @"INSERT INTO Balance (AccountFID, FiscalYearFID, AmountDebit, AmountCredit, AmountDebitFC, AmountCreditFC,
                            NumDebit, NumCredit, ResultCFDebitAmount, ResultCFCreditAmount)
                        VALUES (@accountFID, @fiscalYearFID, @amountDebit, @amountCredit, @amountDebitFC, @amountCreditFC, @numDebit, @numCredit, 0, 0)";
                dbm.CommandParameters.AddWithValue("@accountFID", Int32.Parse(key[0]));
                dbm.CommandParameters.AddWithValue("@fiscalYearFID", Int32.Parse(key[1]));
                dbm.CommandParameters.AddWithValue("@amountDebit", t.amountDebit);
                dbm.CommandParameters.AddWithValue("@amountCredit", t.amountCredit);
                dbm.CommandParameters.AddWithValue("@amountDebitFC", t.amountDebitFC);
                dbm.CommandParameters.AddWithValue("@amountCreditFC", t.amountCreditFC);
                dbm.CommandParameters.AddWithValue("@numDebit", t.numDebit);
                dbm.CommandParameters.AddWithValue("@numCredit", t.numCredit);
                err = dbm.dbExec();
                if (err != TzCommandError.None)
                    return err;
                changed = true;
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// Checks the stored Balance rows against the postings without writing: Generic when
        /// any account and year differs.
        /// </summary>
        internal TzCommandError Compare(int clientID)
        {
            Dictionary<string, Totals> computed, stored;
            TzCommandError err = Load(clientID, out computed, out stored);
            if (err != TzCommandError.None)
                return err;

            foreach (KeyValuePair<string, Totals> pair in computed)
            {
                Totals old;
                if (!stored.TryGetValue(pair.Key, out old) || !old.SameAs(pair.Value))
                    return TzCommandError.Generic;
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// The totals from the postings and the stored ones, keyed "accountFID:fiscalYearFID".
        /// Every account of the client gets computed totals for every fiscal year (zero without
        /// postings).
        /// </summary>
        private TzCommandError Load(int clientID, out Dictionary<string, Totals> computed, out Dictionary<string, Totals> stored)
        {
            computed = new Dictionary<string, Totals>();
            stored = new Dictionary<string, Totals>();
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            DataTable dtAccount;
            dbm.Table = TzTable.Account;
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.ID;
            dbm.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, clientID);
            TzCommandError err = dbm.dbSelect(out dtAccount);
            if (err != TzCommandError.None)
                return err;
            ArrayList accounts = new ArrayList();
            foreach (DataRow row in dtAccount.Rows)
                accounts.Add(new TzDataRow(row)[TzAccountFilter.ID].IntValue);

            TzDataTable dtFY;
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, clientID);
            err = dbm.dbSelect(out dtFY);
            if (err != TzCommandError.None)
                return err;
            if (accounts.Count == 0 || dtFY.Rows.Count == 0)
                return TzCommandError.None;

            foreach (TzDataRow fy in dtFY.Rows)
            {
                int fiscalYearID = fy[TzFiscalYearFilter.ID].IntValue;
                foreach (int accountID in accounts)
                    computed.Add(accountID + ":" + fiscalYearID, new Totals());

                DataTable dtPostings;
                err = Balance.SelectPostings(TZ_CI, accounts, fy[TzFiscalYearFilter.DateFrom].DateValue.Date, fy[TzFiscalYearFilter.DateUntil].DateValue.Date, out dtPostings);
                if (err != TzCommandError.None)
                    return err;

                foreach (DataRow row in dtPostings.Rows)
                {
                    TzDataRow posting = new TzDataRow(row);
                    bool isDebit = posting[TzPostingFilter.IsDebit].BooleanValue;
                    int accountFID = posting[TzPostingFilter.AccountFID].IntValue;
                    int vatAccountFID = posting[TzPostingFilter.VatAccountFID].IntValue;
                    Add(computed, accountFID + ":" + fiscalYearID, isDebit, posting[TzPostingFilter.Amount].DecimalValue, posting[TzPostingFilter.FcAmount].DecimalValue);
                    if (vatAccountFID > 0 && vatAccountFID != accountFID && !posting[TzPostingFilter.VatAmount].IsNull)
                        Add(computed, vatAccountFID + ":" + fiscalYearID, isDebit, posting[TzPostingFilter.VatAmount].DecimalValue, posting[TzPostingFilter.VatFcAmount].DecimalValue);
                }
            }

            DataTable dtStored;
            dbm.Reset();
            dbm.CommandText = @"SELECT AccountFID, FiscalYearFID, AmountDebit, AmountCredit, AmountDebitFC, AmountCreditFC, NumDebit, NumCredit
                FROM Balance WHERE FiscalYearFID IN (SELECT FiscalYearID FROM FiscalYear WHERE ClientFID = @clientFID)";
            dbm.CommandParameters.AddWithValue("@clientFID", clientID);
            err = dbm.dbFill("Balance", out dtStored);
            if (err != TzCommandError.None)
                return err;
            foreach (DataRow row in dtStored.Rows)
            {
                Totals t = new Totals();
                t.amountDebit = ToDecimal(row["AmountDebit"]);
                t.amountCredit = ToDecimal(row["AmountCredit"]);
                t.amountDebitFC = ToDecimal(row["AmountDebitFC"]);
                t.amountCreditFC = ToDecimal(row["AmountCreditFC"]);
                t.numDebit = row.IsNull("NumDebit") ? 0 : Convert.ToInt32(row["NumDebit"]);
                t.numCredit = row.IsNull("NumCredit") ? 0 : Convert.ToInt32(row["NumCredit"]);
                stored[row["AccountFID"] + ":" + row["FiscalYearFID"]] = t;
            }
            return TzCommandError.None;
        }

        private static void Add(Dictionary<string, Totals> totals, string key, bool isDebit, decimal amount, decimal fcAmount)
        {
            Totals t;
            if (!totals.TryGetValue(key, out t))
                return;
            if (isDebit)
            {
                t.amountDebit += amount;
                t.amountDebitFC += fcAmount;
                t.numDebit++;
            }
            else
            {
                t.amountCredit += amount;
                t.amountCreditFC += fcAmount;
                t.numCredit++;
            }
        }

        private static decimal ToDecimal(object value)
        {
            return value == DBNull.Value ? 0m : Convert.ToDecimal(value);
        }
    }
}
