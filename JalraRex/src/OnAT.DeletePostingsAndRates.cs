/*
 * Reverses and deletes a transaction's postings, and builds account, currency-rate and valuation
 * tables for the current client. DeletePostingsByTransactionGuid loads the postings and fiscal
 * years, reverses account balances for confirmed postings, and winds back related invoice-balance
 * rows. It then deletes the posting rows when asked to. The GetAccountTable overloads fill in
 * defaults and pass on to a version that takes a TzDBManager already pointed at the Account table.
 * CheckAccountBalance blanks balances the caller may not read, GetCurrencyRate merges current and
 * dated exchange rates into one sorted table, and GetValuationAccount settles the valuation date
 * and adds its results to the client's output tables.
 */
#region Namespaces

using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using TelbeNix;
using IxtaVik;
using JalraRex;

#endregion Namespaces

namespace JalraRex
{
    internal partial class OnAT : TransactionCommon
    {
        #region DeletePostingsByTransactionGuid(..)
        /// <summary>
        /// Reverses the effect of a transaction's postings, then physically deletes them when
        /// deletePhysically is true. The balance and invoice-balance reversals run only when
        /// deletePhysically is false, so a physical delete removes rows without touching any
        /// balance. Each step returns its first error straight away, and updates already made are
        /// not undone here.
        /// </summary>
        internal static TzCommandError DeletePostingsByTransactionGuid(TzNetClient TZ_CI, int intClientID, Guid guidTransactionID, DateTime dateDocDate, bool boolIsConfirmed, int fiscalYearFID, TzTransactionType transactionType, bool deletePhysically)
        {
            TzCommandError error = TzCommandError.NONE;

            DataTable dtPostings = null;
            // One TzDBManager serves every query, update and delete in this method, so each step
            // sets Table, the filters and the criteria it needs right before its call.
            TzDBManager dbm = new TzDBManager(TZ_CI);
            // load postings of the transaction
            dbm.Table = TzTable.Posting;
            // Every posting column with no foreign columns, matched on both the transaction guid
            // and the client. The same dtPostings feeds the balance loop and the invoice-balance
            // loop below.
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            dbm.Criteria.Add(TzPostingFilter.TransactionGuid, TzSQLOperator.Equal,
                guidTransactionID);
            dbm.Criteria.Add(TzPostingFrnFilter.ClientFID, TzSQLOperator.Equal,
                intClientID);
            error = dbm.dbSelect(out dtPostings);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            // Fiscal years ending on or after the document date, in ascending begin-date order.
            // Rows[0] is the earliest of them and is used as the document's year. With years A, B
            // and C and a document dated inside B, the rows are B and C and Rows[0] is B.
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, intClientID);
            dbm.Criteria.Add(TzFiscalYearFilter.EndDate, TzSQLOperator.GreaterOrEqual, dateDocDate);
            dbm.Order.Add(TzFiscalYearFilter.BeginDate, SortOrder.Ascending);
            DataTable dtFiscalYear = null;
            error = dbm.dbSelect(out dtFiscalYear);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            // At least one fiscal year must end on or after dateDocDate. With none, Rows[0] throws
            // instead of returning an error code.
            int intCurrentFiscalYearID = Convert.ToInt32(dtFiscalYear.Rows[0]["fiscalYearID"]);
            // All fiscal years from the document's year onward. Balance-sheet accounts, carried
            // forward, have their reversal applied to every one of these years; expense and
            // revenue accounts touch only the document's year.
            string balanceFiscalYears = SQLTransaction.TableRowsToList(dtFiscalYear, "fiscalYearID");
            DataTable dtAccount = null;
            // update balances only if posting is confirmed
            if (boolIsConfirmed && ! deletePhysically)
            {
                // Closing postings and rows whose amount is DBNull are passed over. Every other
                // posting of the transaction is reversed on its account and, where a separate VAT
                // account applies, on that account too.
                foreach (DataRow drPosting in dtPostings.Rows)
                {
                    if ((int)drPosting["postingTypeFID"] != (int)TzPostingType.ClosingPosting)
                    {
                        if (!Convert.IsDBNull(drPosting["amount"]))
                        {
                            // update balance of accountFID 
                            int intAccountFID = (int)drPosting["accountFID"];
                            // These direct casts assume vatFID, fcAmount and isDebit are never
                            // DBNull. Only amount is tested for DBNull before this point.
                            int intVatFID = (int)drPosting["vatFID"];
                            decimal decAmount = (decimal)drPosting["amount"];
                            decimal decFcAmount = (decimal)drPosting["fcAmount"];
                            bool isDebit = (bool)drPosting["isDebit"];

                            dbm.Table = TzTable.Account;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.AccTypeFID;
                            // The account is looked up by the ID filter with the int accountFID.
                            dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, intAccountFID);
                            error = dbm.dbSelect(out dtAccount);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            if (dtAccount == null || dtAccount.Rows.Count != 1)
                            {
                                return TzCommandError.NO_DATA;
                            }
                            // accTypeFID is stored as an int and cast to the enum. It decides both
                            // the fiscal-year span and whether the result balance is touched.
                            TzAccountTypeEnum accType = (TzAccountTypeEnum)(int)dtAccount.Rows[0]["accTypeFID"];

                            string fiscalYears;
                            // Expense and revenue accounts get only the document year's ID. Every
                            // other type gets the list of that year and all later years.
                            if (accType == TzAccountTypeEnum.Expense || accType == TzAccountTypeEnum.Revenue)
                            {
                                fiscalYears = intCurrentFiscalYearID.ToString();
                            }
                            else
                            {
                                fiscalYears = balanceFiscalYears;
                            }

                            // The posting's amount and foreign-currency amount go in unchanged,
                            // together with its own isDebit flag and the year set chosen just
                            // above.
                            error = Balance.dbUpdateBalance(TZ_CI, fiscalYears, intAccountFID, decAmount, decFcAmount, isDebit, false);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            // update result balance
                            if (accType == TzAccountTypeEnum.Liability || accType == TzAccountTypeEnum.Income)
                            {
                                ResultBalance.dbUpdateResultBalance(
                                    dbm,
                                    isDebit ? decAmount : 0M,
                                    !isDebit ? decAmount : 0M,
                                    intCurrentFiscalYearID,
                                    false, false);
                            }

                            // update number of postings
                            error = Balance.dbUpdateNumberOfPostings(TZ_CI, fiscalYears, intAccountFID, isDebit, false);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            int vatAccountFID = (int)drPosting["vatAccountFID"];

                            // The VAT leg runs only when the posting has both a VAT code and a VAT
                            // account, neither being -1. The VAT account must also differ from the
                            // posting's own account, so that account is not updated a second time
                            // with the VAT amount.
                            if (intVatFID != -1 && vatAccountFID != -1 && intAccountFID != vatAccountFID)
                            {
                                // update also opposite account, get balance info off opposite account
                                if (!Convert.IsDBNull(drPosting["vatAmount"]))
                                {
                                    // update balance of vatAccountFID 
                                    decimal decVatAmount = (decimal)drPosting["vatAmount"];
                                    decimal decVatFcAmount = (decimal)drPosting["vatFcAmount"];

                                    // Same lookup and year choice as for the main account, now for
                                    // the VAT account. The accType and fiscalYears variables are
                                    // reused, so nothing later in this iteration sees the main
                                    // account's values.
                                    dbm.Table = TzTable.Account;
                                    dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.AccTypeFID;
                                    dbm.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, vatAccountFID);
                                    error = dbm.dbSelect(out dtAccount);
                                    if (error != TzCommandError.NONE)
                                    {
                                        return error;
                                    }
                                    if (dtAccount == null || dtAccount.Rows.Count != 1)
                                    {
                                        return TzCommandError.NO_DATA;
                                    }
                                    accType = (TzAccountTypeEnum)(int)dtAccount.Rows[0]["accTypeFID"];

                                    if (accType == TzAccountTypeEnum.Expense || accType == TzAccountTypeEnum.Revenue)
                                    {
                                        fiscalYears = intCurrentFiscalYearID.ToString();
                                    }
                                    else
                                    {
                                        fiscalYears = balanceFiscalYears;
                                    }

                                    // The VAT amounts use the main posting's isDebit flag, because
                                    // the VAT row carries no direction of its own.
                                    error = Balance.dbUpdateBalance(TZ_CI, fiscalYears, vatAccountFID, decVatAmount, decVatFcAmount, isDebit, false);
                                    if (error != TzCommandError.NONE)
                                    {
                                        return error;
                                    }
                                    // update result balance
                                    if (accType == TzAccountTypeEnum.Liability || accType == TzAccountTypeEnum.Income)
                                    {
                                        ResultBalance.dbUpdateResultBalance(
                                            dbm,
                                            isDebit ? decVatAmount : 0M,
                                            !isDebit ? decVatAmount : 0M,
                                            intCurrentFiscalYearID,
                                            false, false);
                                    }

                                    // update number of postings
                                    error = Balance.dbUpdateNumberOfPostings(TZ_CI, fiscalYears, vatAccountFID, isDebit, false);
                                    if (error != TzCommandError.NONE)
                                    {
                                        return error;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // if delete transaction then do not check for related invoices or delete phisically
            if (transactionType != TzTransactionType.Delete && ! deletePhysically)
            {
                // update invoiceBalance
                foreach (DataRow posting in dtPostings.Rows)
                {
                    // TzDataRow wraps the raw row for typed access such as GuidValue, IntValue and
                    // BooleanValue.
                    TzDataRow drPosting = new TzDataRow(posting);

                    // if relBillID is available, update the invoiceBalance table -> sum of openings and payments stored
                    if (drPosting[TzPostingFilter.RelBillFID].GuidValue != Guid.Empty &&
                        drPosting[TzPostingFilter.TransactionGuid].GuidValue != drPosting[TzPostingFilter.RelBillFID].GuidValue &&
                        // Not for opening balances
                        drPosting[TzPostingFilter.PostingTypeFID].IntValue != (int)TzPostingType.OpeningBalance &&
                        // Not for opening payments
                        drPosting[TzPostingFilter.PostingTypeFID].IntValue != (int)TzPostingType.OpeningPayment &&
                        // Not for closing balances
                        drPosting[TzPostingFilter.PostingTypeFID].IntValue != (int)TzPostingType.ClosingBalance &&
                        // Not for closing postings
                        drPosting[TzPostingFilter.PostingTypeFID].IntValue != (int)TzPostingType.ClosingPosting)
                    {
                        // search related invoice
                        TzDataTable dtInvoiceBalance = null;
                        // The invoice-balance row is keyed by the related bill's guid and the
                        // fiscalYearFID argument, not by the year found from the document date.
                        dbm.Table = TzTable.InvoiceBalance;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzInvoiceBalanceFilter.PostingFID, TzSQLOperator.Equal, drPosting[TzPostingFilter.RelBillFID].GuidValue);
                        dbm.Criteria.Add(TzInvoiceBalanceFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearFID);

                        error = dbm.dbSelect(out dtInvoiceBalance);
                        if (error != TzCommandError.NONE)
                        {
                            return error;
                        }

                        // When no invoice-balance row exists for the bill, there is nothing to
                        // wind back for this posting.
                        if (dtInvoiceBalance.Rows.Count > 0)
                        {
                            dbm.Table = TzTable.InvoiceBalance;
                            dbm.DataRow = dtInvoiceBalance.Rows[0];

                            // if it is a payment subtract the amount from the payment balance else from the invoice opening
                            if (drPosting[TzPostingFilter.IsPayment].BooleanValue)
                            {
                                // just subtract the amount from payment and wkz  payment
                                if (boolIsConfirmed)
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalBalance].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.OriginalBalance].DecimalValue -
                                        drPosting[TzPostingFilter.Amount].DecimalValue;

                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalWkzBalance].Value =
                                       dbm.DataRow[TzInvoiceBalanceFilter.OriginalWkzBalance].DecimalValue -
                                       drPosting[TzPostingFilter.FcAmount].DecimalValue;
                                }
                                else
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimBalance].Value =
                                       dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimBalance].DecimalValue -
                                       drPosting[TzPostingFilter.Amount].DecimalValue;
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimWkzBalance].Value =
                                       dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimWkzBalance].DecimalValue -
                                       drPosting[TzPostingFilter.FcAmount].DecimalValue;
                                }
                            }
                            else
                            {
                                if (boolIsConfirmed)
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpening].Value =
                                       dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpening].DecimalValue -
                                       drPosting[TzPostingFilter.Amount].DecimalValue;
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpeningWkz].Value =
                                       dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpeningWkz].DecimalValue -
                                       drPosting[TzPostingFilter.FcAmount].DecimalValue;
                                }
                                else
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpening].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpening].DecimalValue -
                                        drPosting[TzPostingFilter.Amount].DecimalValue;
                                    dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpeningWkz].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpeningWkz].DecimalValue -
                                        drPosting[TzPostingFilter.FcAmount].DecimalValue;
                                }
                            }

                            // if balance == 0 , delete the record
                            if (dbm.DataRow[TzInvoiceBalanceFilter.OriginalBalance].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalWkzBalance].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpening].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalOpeningWkz].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpening].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimOpeningWkz].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimBalance].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.OriginalSimWkzBalance].DecimalValue == 0)
                            {
                                // The delete targets the invoice-balance row by its own guid.
                                dbm.Criteria.Add(TzInvoiceBalanceFilter.Guid, TzSQLOperator.Equal, dtInvoiceBalance.Rows[0].Guid);
                                error = dbm.dbDelete();
                                if (error != TzCommandError.NONE)
                                {
                                    return error;
                                }
                            }
                            else
                            {
                                // Finds the most recent remaining posting on the same bill in the
                                // same fiscal year, other than the one being removed. TopValue 1
                                // together with LogDate descending returns only the newest match.
                                // Opening balances, closing balances and opening payments are
                                // excluded.
                                TzDataTable dtPhase = null;
                                dbm.Table = TzTable.Posting;
                                dbm.TopValue = 1;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.TransactionGuid;
                                dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.NotEqual, (int)TzPostingType.OpeningBalance);
                                dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.NotEqual, (int)TzPostingType.ClosingBalance);
                                dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.NotEqual, (int)TzPostingType.OpeningPayment);
                                dbm.Criteria.Add(TzPostingFilter.RelBillFID, TzSQLOperator.Equal, dtInvoiceBalance.Rows[0][TzInvoiceBalanceFilter.PostingFID].GuidValue);
                                dbm.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.Equal, dtInvoiceBalance.Rows[0][TzInvoiceBalanceFilter.FiscalYearFID].IntValue);
                                dbm.Criteria.Add(TzPostingFilter.RelBillFID, TzSQLOperator.NotEqual, TzPostingFilter.TransactionGuid);
                                dbm.Criteria.Add(TzPostingFilter.TransactionGuid, TzSQLOperator.NotEqual, drPosting[TzPostingFilter.TransactionGuid].Value);
                                dbm.Order.Add(TzPostingFrnFilter.LogDate, SortOrder.Descending);
                                error = dbm.dbSelect(out dtPhase);
                                if (error != TzCommandError.NONE)
                                {
                                    return error;
                                }

                                dbm.Table = TzTable.InvoiceBalance;
                                dbm.DataRow = dtInvoiceBalance.Rows[0];
                                // LastPostingFID becomes that posting's transaction guid. When no
                                // other posting remains, it becomes Guid.Empty.
                                if (dtPhase.Rows.Count > 0)
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.LastPostingFID].Value = dtPhase.Rows[0][TzPostingFilter.TransactionGuid].Value;
                                }
                                else
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.LastPostingFID].Value = Guid.Empty;
                                }

                                // UpdFlt.All has every column bit set, so the XORs clear the three
                                // key columns. The update then writes the changed sums and
                                // LastPostingFID but never the row's identity.
                                dbm.UpdFlt = dbm.UpdFlt.All ^ TzInvoiceBalanceFilter.Guid ^ TzInvoiceBalanceFilter.PostingFID ^ TzInvoiceBalanceFilter.FiscalYearFID;
                                dbm.Criteria.Add(TzInvoiceBalanceFilter.Guid, TzSQLOperator.Equal, dtInvoiceBalance.Rows[0].Guid);
                                error = dbm.dbUpdate();
                                if (error != TzCommandError.NONE)
                                {
                                    return error;
                                }
                            }
                        }
                    }
                }
            }

            // for closing postings no related postings are available -> none entry into invoice balance -> no updating is necessary
            // for opening balance all relBillFIDs are glued together: if between they stop to exist, this does not have any effect because clearing
            // is then not possible anymore

            // remove booking entries
            if (deletePhysically)
            {
                dbm.Table = TzTable.Posting;
                dbm.Criteria.Add(TzPostingFilter.TransactionGuid, TzSQLOperator.Equal, guidTransactionID);
                error = dbm.dbDelete();
                return error;
            }
            return error;
        }
        #endregion DeletePostingsByTransactionGuid(..)

        #region GetAccountTable(..)
        /// <summary>
        /// Wraps a single account type in an array, with no transaction type, onlyMoney false,
        /// inactive accounts included and no linked table.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            TzAccountTypeEnum accType,
            ref DataTable dtAccount)
        {
            return GetAccountTable(TZ_CI, TzTransactionType.None, new TzAccountTypeEnum[] { accType }, false, true, null, ref dtAccount);
        }
        /// <summary>
        /// Same defaults as the single-type overload, for several account types at once.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            TzAccountTypeEnum[] accTypes,
            ref DataTable dtAccount)
        {
            return GetAccountTable(TZ_CI, TzTransactionType.None, accTypes, false, true, null, ref dtAccount);
        }

        /// <summary>
        /// No account-type filter, so every type is returned. clientFID defaults to -1 and is
        /// passed through unchanged.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            ref DataTable dtAccount,
            int clientFID = -1)
        {
            return GetAccountTable(TZ_CI, TzTransactionType.None, null, false, true, null, ref dtAccount, clientFID);
        }
        /// <summary>
        /// The only convenience overload that lets the caller exclude inactive accounts or pass a
        /// linked table.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            DataTable dtLinkedTable,
            bool withInactive,
            ref DataTable dtAccount)
        {
            return GetAccountTable(TZ_CI, TzTransactionType.None, null, false, withInactive, dtLinkedTable, ref dtAccount);
        }

        /// <summary>
        /// Creates a fresh TzDBManager on the Account table and hands every argument to the
        /// overload that takes the manager.
        /// </summary>
        internal static TzCommandError GetAccountTable(
            TzNetClient TZ_CI,
            TzTransactionType type,
            TzAccountTypeEnum[] accTypes,
            bool onlyMoney,
            bool withInactive,
            DataTable dt_Posting,
            ref DataTable dtAccount,
            int clientFID = -1)
        {
            TzDBManager DBManager = new TzDBManager(TZ_CI);
            DBManager.Table = TzTable.Account;
            return GetAccountTable(TZ_CI, DBManager, type, accTypes, onlyMoney, withInactive, dt_Posting, ref dtAccount, clientFID);
        }
        #endregion GetAccountTable(..)

        #region CheckAccountBalance(..)
        /// <summary>
        /// An empty column list means only the standard balance fields are blanked.
        /// </summary>
        internal static void CheckAccountBalance(
            TzNetClient TZ_CI,
            DataTable dtAccount)
        {
            CheckAccountBalance(TZ_CI, dtAccount, new string[] { });
        }

        /// <summary>
        /// Every row is rewritten in place, so the caller's dtAccount is changed and nothing new is
        /// returned.
        /// </summary>
        internal static void CheckAccountBalance(
            TzNetClient TZ_CI,
            DataTable dtAccount,
            string[] columnToCheck)
        {
            foreach (DataRow dr in dtAccount.Rows)
            {
                TzDataRow drAccount = new TzDataRow(dr);
                // A hidden account stays hidden only for a caller without read access to hidden
                // saldos. For that caller all four balance fields become 0. For any other row,
                // including hidden rows seen by a caller with access, the flag is set to false.
                if (drAccount[TzAccountFrnFilter.IsHiddenByMember].BooleanValue &&
                    !TZ_CI.Access(TzAccessArea.HiddenSaldos, TzAccessMethod.R))
                {
                    drAccount[TzAccountFrnFilter.IsHiddenByMember].Value = true;
                    drAccount[TzAccountFrnFilter.PreciousMetalBalance].Value = 0;
                    drAccount[TzAccountFrnFilter.PreciousMetalRemoteBalance].Value = 0;
                    drAccount[TzAccountFilter.Balance].Value = 0;
                    drAccount[TzAccountFilter.RemoteBalance].Value = 0;
                    // Extra columns are zeroed only when present in dtAccount. Names the table
                    // lacks are ignored without an error.
                    foreach (string column in columnToCheck)
                    {
                        if (dtAccount.Columns.Contains(column))
                        {
                            dr[column] = 0;
                        }
                    }
                }
                else
                {
                    drAccount[TzAccountFrnFilter.IsHiddenByMember].Value = false;
                }
                // The edits above went through the TzDataRow wrapper, so they are copied back into
                // the underlying DataRow here.
                drAccount.ExportToDataRow(dr);
            }
        }
        #endregion CheckAccountBalance(..)

        #region GetCurrencyRate(..)
        internal static TzCommandError GetCurrencyRate(
            TzNetClient TZ_CI,
            out TzDataTable dtCurrencyRates)
        {
            dtCurrencyRates = null;
            TzDBManager dbm = new TzDBManager(TZ_CI);

            #region Load current rates
            // Non-deleted currencies of the current client, with code and current exchange rate,
            // ordered by code.
            dbm.Table = TzTable.Currency;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.CurrencyCode | TzCurrencyFilter.ExchangeRate;
            dbm.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.Add(TzCurrencyFrnFilter.IsDeleted, TzSQLOperator.Equal, false);

            dbm.Order.Add(TzCurrencyFilter.CurrencyCode);
            TzDataTable dtCurrency = null;
            TzCommandError error = dbm.dbSelect(out dtCurrency);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            #endregion Load current rates

            #region Load Last FiscalYear
            // Fiscal-year begin dates of the client in BeginDate order. Rows[0] then gives the
            // cutoff for dated rates, and at least one fiscal year must exist or it throws.
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.BeginDate;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            dbm.Order.Add(TzFiscalYearFilter.BeginDate);
            TzDataTable dtFiscalYear = null;
            error = dbm.dbSelect(out dtFiscalYear);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            DateTime lastFiscalYear = dtFiscalYear.Rows[0][TzFiscalYearFilter.BeginDate].DateValue;

            #endregion Load Last FiscalYear

            #region Create Default Table
            // Each currency gets a base row with DateFrom set to DateTime.MinValue and its current
            // rate. That way every currency has a rate for any date earlier than its first dated
            // entry.
            TzDataTable dtCurrencyRate = new TzDataTable(TzTable.CurrencyRate);
            foreach (TzDataRow drCurrency in dtCurrency.Rows)
            {
                TzDataRow drCurrencyRate = dtCurrencyRate.NewRow();
                drCurrencyRate[TzCurrencyRateFrnFilter.CurrencyCode].Value = drCurrency[TzCurrencyFilter.CurrencyCode].Value;
                drCurrencyRate[TzCurrencyRateFilter.DateFrom].Value = DateTime.MinValue;
                drCurrencyRate[TzCurrencyRateFilter.ExchangeRate].Value = drCurrency[TzCurrencyFilter.ExchangeRate].Value;
                dtCurrencyRate.Rows.Add(drCurrencyRate);
            }
            #endregion Create Default Table

            #region Load CurrencyRates after last fiscal year
            // Dated rates of the client from the cutoff onward, with the currency code taken from
            // the foreign side, ordered by code and date.
            dbm.Table = TzTable.CurrencyRate;

            dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.DateFrom | TzCurrencyRateFilter.ExchangeRate;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzCurrencyRateFrnFilter.CurrencyCode;

            dbm.Criteria.Add(TzCurrencyRateFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.Add(TzCurrencyRateFilter.DateFrom, TzSQLOperator.GreaterOrEqual, lastFiscalYear);

            dbm.Order.Add(TzCurrencyRateFrnFilter.CurrencyCode);
            dbm.Order.Add(TzCurrencyRateFilter.DateFrom, SortOrder.Ascending);

            TzDataTable dtCurrencyRateAfterLastFiscalYear = null;
            error = dbm.dbSelect(out dtCurrencyRateAfterLastFiscalYear);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            foreach (TzDataRow dr in dtCurrencyRateAfterLastFiscalYear.Rows)
            {
                dtCurrencyRate.Rows.Add(new TzDataRow(dr, false));
            }
            #endregion Load CurrencyRates after last fiscal year

            // Only code, rate and DateFrom are exported, which drops any other columns the
            // TzDataTable carries.
            DataTable dtCurrencyRateRaw = dtCurrencyRate.Export(TzFilter.EmptyFilter | TzCurrencyRateFrnFilter.CurrencyCode | TzCurrencyRateFilter.ExchangeRate | TzCurrencyRateFilter.DateFrom);

            DataView dvCurrencyRateRaw = dtCurrencyRateRaw.DefaultView;
            // Sorting by code, then date, puts each base row first in its group because
            // DateTime.MinValue sorts lowest. For example, CHF rows come out as MinValue/current
            // rate, then each dated rate in ascending order.
            dvCurrencyRateRaw.Sort = "currencyCode ASC, dateFrom ASC";
            // Clone copies the schema only. Importing the rows in view order builds a table whose
            // physical row order is the sorted one.
            DataTable dtCurrencySorted = dtCurrencyRateRaw.Clone();
            foreach (DataRowView drv in dvCurrencyRateRaw)
            {
                dtCurrencySorted.ImportRow(drv.Row);
            }
            dtCurrencyRates = new TzDataTable(dtCurrencySorted);

            return TzCommandError.NONE;
        }
        #endregion GetCurrencyRate(..)

        #region GetValuationAccount(..)
        internal static TzCommandError GetValuationAccount(
            TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;

            DateTime dtValuationDate = DateTime.MinValue;
            bool boolUseDailyRates = false;

            // get last valuation date and last used currency rate function
            TzDBManager dbm = new TzDBManager(TZ_CI);
            TzDataTable dtFiscalYear = null;
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FiskalValuation | TzFiscalYearFilter.UseDailyRates |
                TzFiscalYearFilter.BeginDate | TzFiscalYearFilter.EndDate;
            // Reads the valuation settings and the date bounds of the fiscal year currently
            // selected on TZ_CI.
            dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            error = dbm.dbSelect(out dtFiscalYear);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            // When the input holds a valid ValuationInfo table, its values are saved on the fiscal
            // year. When the check fails, the stored values are used instead. A failed check only
            // chooses the branch; this method does not return the error.
            error = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "ValuationInfo", 1,
                        new object[] {
                                "valuationDate",
                                "System.DateTime",
                                "useDailyRates",
                                "System.Boolean" });

            if (error == TzCommandError.NONE)
            {
                dtValuationDate = (DateTime)TZ_CI.ds_in.Tables["ValuationInfo"].Rows[0]["valuationDate"];
                boolUseDailyRates = (bool)TZ_CI.ds_in.Tables["ValuationInfo"].Rows[0]["useDailyRates"];
                dbm.Table = TzTable.FiscalYear;
                // Only the valuation date and the daily-rates flag are written, to the fiscal year
                // whose ID matches TZ_CI.FiscalYearID.
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzFiscalYearFilter.FiskalValuation | TzFiscalYearFilter.UseDailyRates;
                dbm.DataRow[TzFiscalYearFilter.FiskalValuation].Value = dtValuationDate;
                dbm.DataRow[TzFiscalYearFilter.UseDailyRates].Value = boolUseDailyRates;
                dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                error = dbm.dbUpdate();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            else
            {
                // Fallback to the values stored on the fiscal year.
                dtValuationDate = dtFiscalYear.Rows[0][TzFiscalYearFilter.FiskalValuation].DateValue;
                boolUseDailyRates = dtFiscalYear.Rows[0][TzFiscalYearFilter.UseDailyRates].BooleanValue;
            }
            // The date is clamped into the fiscal year's range. An unset DateTime.MinValue becomes
            // BeginDate, and a date past the year becomes EndDate.
            if (dtValuationDate < dtFiscalYear.Rows[0][TzFiscalYearFilter.BeginDate].DateValue)
            {
                dtValuationDate = dtFiscalYear.Rows[0][TzFiscalYearFilter.BeginDate].DateValue;
            }
            if (dtValuationDate > dtFiscalYear.Rows[0][TzFiscalYearFilter.EndDate].DateValue)
            {
                dtValuationDate = dtFiscalYear.Rows[0][TzFiscalYearFilter.EndDate].DateValue;
            }
            DataTable dtCurrency = null, dtCurrencyRate = null;
            // GetValuation fills the currency and rate tables for the clamped date and the chosen
            // rate mode.
            error = GetValuation(TZ_CI, dtValuationDate, boolUseDailyRates, ref dtCurrency, ref dtCurrencyRate);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            DataTable dtAccount = null;
            // The account overload with defaults returns accounts of every type, inactive ones
            // included.
            error = GetAccountTable(TZ_CI, ref dtAccount);
            if (error != TzCommandError.NONE)
            {
                return error;
            }

            // The effective values are returned with the same table name and columns as the input,
            // so the caller sees the clamped date rather than the one it sent.
            DataTable dtValuationInfo = new DataTable("ValuationInfo");
            dtValuationInfo.Columns.Add("valuationDate", typeof(DateTime));
            dtValuationInfo.Columns.Add("useDailyRates", typeof(bool));
            dtValuationInfo.Rows.Add(dtValuationInfo.NewRow());
            dtValuationInfo.Rows[0]["valuationDate"] = dtValuationDate;
            dtValuationInfo.Rows[0]["useDailyRates"] = boolUseDailyRates;

            // Four tables go to the client's output: accounts, currencies, currency rates and
            // ValuationInfo. They are added only after every step has succeeded, so a failure
            // returns before any output is added.
            TZ_CI.AddOutTable(dtAccount);
            TZ_CI.AddOutTable(dtCurrency);
            TZ_CI.AddOutTable(dtCurrencyRate);
            TZ_CI.AddOutTable(dtValuationInfo);

            return TzCommandError.NONE;
        }
        #endregion GetValuationAccount(..)
    }
}
