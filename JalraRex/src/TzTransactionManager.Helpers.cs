/*
 * Keeps the transaction manager's lookup helpers, its buffered account-balance bookkeeping and the
 * reversal of a transaction's postings. DeletePostings reads a transaction's postings through dbm
 * and queues balance reversals in balanceManager. It then adjusts or deletes the linked
 * invoice-balance rows. BalanceManager must first be loaded from balance rows with AddData;
 * AddRecord then buffers changes, and Commit applies them to the loaded totals. The Get* helpers
 * search the in-memory tables dt_Transactions, dt_Invoices, dt_Payments, dt_PaymentRuns,
 * dt_Postings and dt_FiscalYears. The remaining helpers issue single updates and deletes through
 * the shared dbm.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;

using IxtaVik;
using ZenveRa;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using System.Globalization;
using TelbeNix;


namespace JalraRex
{
    internal partial class TzTransactionManager : TzBaseManager
    {
        /// <summary>
        /// Cache of DataTables keyed by TzJokerType.
        /// </summary>
        Dictionary<TzJokerType, DataTable> dictJokers = new Dictionary<TzJokerType, DataTable>();


        /// <summary>
        /// Both number fields start at Int32.MaxValue.
        /// </summary>
        int replaceDocNum = Int32.MaxValue;
        int replaceInvoiceNum = Int32.MaxValue;

        /// <summary>
        /// Outer key is an Int32, inner key a DateTime, value a decimal rate.
        /// </summary>
        Dictionary<Int32, Dictionary<DateTime, decimal>> currencyRates = new Dictionary<Int32, Dictionary<DateTime, decimal>>();
        /// <summary>
        /// Maps an Int32 number to the NumData that records its old and new value.
        /// </summary>
        Dictionary<Int32, NumData> replaceDocNums = new Dictionary<Int32, NumData>();
        Dictionary<Int32, NumData> replaceInvoiceNums = new Dictionary<Int32, NumData>();

        /// <summary>
        /// These two maps key NumData by Guid rather than by number.
        /// </summary>
        Dictionary<Guid, NumData> dict_DuplicatedInvoiceNum = new Dictionary<Guid, NumData>();
        Dictionary<Guid, NumData> dict_DuplicatedDocNum = new Dictionary<Guid, NumData>();


        #region Classes
        /// <summary>
        /// Orders posting rows by postingIndex, but any index below 1 sorts after every index of 1
        /// or more. For example, indexes 0 and 2 give 1, so 0 goes last. Two indexes that are both
        /// below 1 are compared numerically.
        /// </summary>
        internal class PostingComparer : IComparer<TzDataRow>
        {
            public int Compare(TzDataRow x, TzDataRow y)
            {
                var index1 = x[TzPostingFilter.postingIndex].IntValue;
                var index2 = y[TzPostingFilter.postingIndex].IntValue;
                if (index1 < 1 && index2 >= 1)
                {
                    return 1;
                }
                else if (index2 < 1 && index1 >= 1)
                {
                    return -1;
                }
                else
                {
                    return index1.CompareTo(index2);
                }
            }
        }
        /// <summary>
        /// Orders currency-rate rows by validFrom, earliest first.
        /// </summary>
        internal class CurrencyRateComparer : IComparer<TzDataRow>
        {
            public int Compare(TzDataRow x, TzDataRow y)
            {
                var date1 = x[TzCurrencyRateFilter.validFrom].DateValue;
                var date2 = y[TzCurrencyRateFilter.validFrom].DateValue;
                return date1.CompareTo(date2);
            }
        }
        /// <summary>
        /// Pairs a Guid and an old number with its new number and the TzNumberArray it belongs to.
        /// </summary>
        internal class NumData
        {
            public Guid ID;
            public Int32 num;
            public Int32 numNew;
            public TzNumberArray numArray;
        }

        /// <summary>
        /// Snapshot of one fiscal-year row, with its ranges turned into half-open intervals and its
        /// bounds as date literals for DataTable.Select.
        /// </summary>
        internal class FY
        {
            public readonly TzDataRow row;
            /// <summary>
            /// ID and the dates keep these sentinels only until the constructor overwrites them.
            /// </summary>
            public readonly Int32 ID = -1;
            public readonly DateTime dateBegin = DateTime.MinValue;
            public readonly DateTime dateEnd = DateTime.MinValue;

            public readonly DateTime docDateBegin = DateTime.MinValue;
            public readonly DateTime docDateEnd = DateTime.MinValue;

            public readonly string dateBeginStr;
            public readonly string dateEndStr;

            public FY(TzDataRow row, DateTime fyLastDate)
            {
                this.row = row;
                ID = row.ID;
                dateBegin = row[TzFiscalYearFilter.dateFrom].DateValue;
                // One day is added, so dateEnd is the midnight after the last day and the range is
                // begin-inclusive, end-exclusive.
                dateEnd = row[TzFiscalYearFilter.dateUntil].DateValue.AddDays(1);

                docDateBegin = row[TzFiscalYearFilter.writeDateFrom].DateValue;
                // The write-date range gets the same extra day as the fiscal-year range.
                docDateEnd = row[TzFiscalYearFilter.writeDateUntil].DateValue.AddDays(1);


                // The '#' wrapping is the DataColumn-expression syntax for date literals. The
                // invariant "d" format keeps month/day/year order independent of the user's
                // culture.
                this.dateBeginStr = "#" + dateBegin.ToString("d", CultureInfo.InvariantCulture) + "#";
                this.dateEndStr = "#" + dateEnd.ToString("d", CultureInfo.InvariantCulture) + "#";
            }
        }
        #endregion

        #region Balance-Transaction
        internal partial class BalanceManager : IEnumerable
        {
            /// <summary>
            /// Maps a GetKey value to a Data object holding the loaded and accumulated totals for
            /// one fiscal year and account.
            /// </summary>
            Hashtable hash_Balance = null;
            /// <summary>
            /// Changes queued by AddRecord that are not yet applied.
            /// </summary>
            List<BalanceManager.Record> balanceRecords = null;
            /// <summary>
            /// Every key touched by ChangeBalance, each listed once.
            /// </summary>
            List<Int64> keys = null;

            internal BalanceManager()
            {
                hash_Balance = new Hashtable();
                balanceRecords = new List<Record>();
                keys = new List<Int64>();
            }



            /// <summary>
            /// Only the pending buffer is dropped; the loaded totals and the touched keys stay.
            /// </summary>
            internal void Clear()
            {
                // balance dismiss records
                balanceRecords.Clear();
            }

            /// <summary>
            /// Applies every buffered record in insertion order, then empties the buffer. Any
            /// record with a year and account pair missing from hash_Balance stops at that year,
            /// and the rest of that record is not applied.
            /// </summary>
            internal void Commit()
            {
                // commit balance records
                foreach (Record record in balanceRecords)
                {
                    ChangeBalance(record);
                }
                Clear();
            }

            // internal - add record (to balance buffer)
            internal void AddRecord(ArrayList fiscalYears, int accountFID, decimal decAmount, decimal decAmountFC, bool DebitOrCredit, bool IncOrDec)
            {
                // Nothing touches hash_Balance here, so the totals are unchanged until Commit.
                balanceRecords.Add(new Record(fiscalYears, accountFID, decAmount, decAmountFC, DebitOrCredit, IncOrDec));
            }
            // internal - add values from balance datatable
            internal TzCommandError AddData(TzDataTable dt_Balance)
            {

                // Each row becomes one Data entry. A second row for the same year and account
                // returns internalProgramError, and the rows before it stay loaded.
                foreach (TzDataRow row in dt_Balance.Rows)
                {
                    var fiscalYearFID = row[TzBalanceFilter.fiscalYearFID].IntValue;
                    var accountFID = row[TzBalanceFilter.accountFID].IntValue;
                    var key = GetKey(fiscalYearFID, accountFID);
                    var data = hash_Balance[key];

                    if (hash_Balance.Contains(key))
                    {
                        return TzCommandError.internalProgramError;
                    }
                    Data temp;
                    temp = new Data();
                    temp.balanceID = row.ID;
                    temp.fiscalYearFID = fiscalYearFID;
                    temp.accountFID = accountFID;
                    temp.accCode = row[TzBalanceFrnFilter.accCode].StringValue;
                    temp.accName = row[TzBalanceFrnFilter.accName].StringValue;
                    temp.fyDateFrom = row[TzBalanceFrnFilter.fyDateFrom].DateValue;

                    temp.accTypeFID = row[TzBalanceFrnFilter.accTypeFID].IntValue;

                    // The stored amounts and counts go into the Init* fields, while the FC amounts
                    // go straight into the running fields.
                    temp.InitAmountDebit = row[TzBalanceFilter.amountDebit].DecimalValue;
                    temp.InitAmountCredit = row[TzBalanceFilter.amountCredit].DecimalValue;
                    temp.InitNumDebit = row[TzBalanceFilter.numDebit].IntValue;
                    temp.InitNumCredit = row[TzBalanceFilter.numCredit].IntValue;

                    temp.amountDebitFC = row[TzBalanceFilter.amountDebitFC].DecimalValue;
                    temp.amountCreditFC = row[TzBalanceFilter.amountCreditFC].DecimalValue;

                    hash_Balance.Add(key, temp);
                }
                return TzCommandError.noError;
            }

            private long GetKey(int fiscalYearFID, int accountFID)
            {
                // Packs the fiscal year into the upper 32 bits and the account into the lower
                // ones. For example, year 3 and account 1200 give 3 × 4294967296 + 1200 =
                // 12884903088.
                return (long)(((long)fiscalYearFID << 32) + accountFID);
            }

            /// <summary>
            /// Applies one record to every fiscal year in its list. IncOrDec picks the sign and
            /// DebitOrCredit picks the side. The posting count on that side moves by one in the
            /// same direction as the amount.
            /// </summary>
            private TzCommandError ChangeBalance(Record record)
            {
                // raw changing balance - debit or credit
                var result = TzCommandError.noError;
                foreach (int fiscalYearFID in record.fiscalYears)
                {
                    var key = GetKey(fiscalYearFID, record.accountFID);
                    var data_obj = hash_Balance[key];
                    // A year and account pair that AddData never loaded returns
                    // internalProgramError at once. Years earlier in the list have already been
                    // changed by then.
                    if (data_obj == null)
                    {
                        return TzCommandError.internalProgramError;
                    }
                    if (!keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                    Data data = (Data)data_obj;
                    // With IncOrDec false, a credit of 100 lowers amountCredit by 100 and
                    // numCredit by 1.
                    int addOrSub = 1; // Add
                    if (record.IncOrDec == false)
                    {
                        addOrSub = -1; // Substract
                    }
                    if (record.DebitOrCredit == true)
                    {
                        data.amountDebit += record.decAmount * addOrSub;
                        data.amountDebitFC += record.decAmountFC * addOrSub;
                        data.numDebit += addOrSub;
                    }
                    else
                    {
                        data.amountCredit += record.decAmount * addOrSub;
                        data.amountCreditFC += record.decAmountFC * addOrSub;
                        data.numCredit += addOrSub;
                    }
                    hash_Balance[key] = data;
                }
                return result;
            }
        }
        #endregion

        /// <summary>
        /// Reverses the balance effect of a transaction's postings and adjusts or removes the
        /// linked invoice balances. The posting rows are deleted only when physicallyRemove is set.
        /// Client-verify transactions skip the reversal and can only be physically deleted.
        /// </summary>
        private TzCommandError DeletePostings(TzDataRow row_Transaction, bool physicallyRemove)
        {
            TzCommandError result = TzCommandError.noError;

            // The transaction's Guid links its postings, and its fiscal year and document date
            // decide which balances the reversal touches.
            Guid tranGuid = row_Transaction.Guid;
            int fiscalYearFID = row_Transaction[TzTransactionFilter.fiscalYearFID].IntValue;
            DateTime docDate = row_Transaction[TzTransactionFilter.docDate].DateTimeValue;

            // get all postings of transaction (skip client verify transactions)
            if (!parent.isClientVerify && !row_Transaction[TzTransactionFilter.isClientVerify].BooleanValue)
            {
                // Only the fields needed to reverse balances are selected. The invoice-balance
                // fields are added below only when they will be used.
                dbm.Table = TzTable.Postings;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzPostingFilter.accountDC
                    | TzPostingFilter.amount
                    | TzPostingFilter.amountFC
                    | TzPostingFilter.amountNBC
                    | TzPostingFilter.amountNBCFC
                    | TzPostingFilter.accountFID
                    | TzPostingFilter.accountCreditFID
                    | TzPostingFilter.accountDebitFID
                    | TzPostingFilter.vatFID
                    | TzPostingFilter.VATAccountFID
                    | TzPostingFilter.VATAmount
                    | TzPostingFilter.VATFCAmount;
                // This is the same test that guards the invoice-balance section, so those fields
                // are read only when they were selected.
                if (row_Transaction[TzTransactionFilter.transactionTypeFID].IntValue != (int)TzTransactionType.balThisYearAfter)
                {
                    dbm.SelFlt = dbm.SelFlt | TzPostingFilter.invoiceBalanceFID | TzPostingFilter.transactionFID | TzPostingFilter.invoiceBalanceCreation;
                }
                dbm.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.equal, tranGuid);
                // Postings that only created an invoice balance take no part in the reversal. The
                // query leaves them out, and the loop below checks for them again.
                dbm.Criteria.Add(TzPostingFilter.invoiceBalanceCreation, TzSQLOperator.unequal, (int)TzTransactionType.createInvoiceBalance);
                TzDataTable dt_Postings = null;
                result = dbm.dbSelect(out dt_Postings);
                if (result != TzCommandError.noError)
                {
                    return result;
                }

                // balance changes
                if (row_Transaction[TzTransactionFilter.isPosted].BooleanValue)
                {
                    // if isPosted
                    ArrayList fiscalYears = null;
                    ArrayList fiscalYearCurrent = new ArrayList();
                    fiscalYearCurrent.Add(fiscalYearFID);
                    ArrayList fiscalYearAll = new ArrayList();
                    // Balance-sheet accounts carry forward, so the reversal applies to every
                    // fiscal year ending on or after the document date. Expense and revenue accounts
                    // are reversed only in the transaction's own year.
                    CreateFiscalYearList(fiscalYearAll, docDate);

                    // Every record is added with IncOrDec false, which subtracts in Commit.
                    // Nothing changes until balanceManager is committed.
                    foreach (TzDataRow row_Posting in dt_Postings.Rows)
                    {
                        if (row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.createInvoiceBalance)
                        {
                            bool DebitCredit = row_Posting[TzPostingFilter.accountDC].BooleanValue;
                            decimal amount = row_Posting[TzPostingFilter.amount].DecimalValue;
                            decimal amountFC = row_Posting[TzPostingFilter.amountFC].DecimalValue;

                            decimal amountNBC = row_Posting[TzPostingFilter.amountNBC].DecimalValue;
                            decimal amountNBCFC = row_Posting[TzPostingFilter.amountNBCFC].DecimalValue;

                            Int32 accFID = row_Posting[TzPostingFilter.accountFID].IntValue;
                            Int32 accountDebitFID = row_Posting[TzPostingFilter.accountDebitFID].IntValue;
                            Int32 accountCreditFID = row_Posting[TzPostingFilter.accountCreditFID].IntValue;

                            // The account class comes from the cached Accounts row.
                            TzAccountTypeEnum acc = (TzAccountTypeEnum)parent.FindRow(TzTable.Accounts, TzAccountFilter.ID, accFID)[TzAccountFilter.accountClassFID].IntValue;

                            if (acc == TzAccountTypeEnum.Expense || acc == TzAccountTypeEnum.Revenue)
                            {
                                fiscalYears = fiscalYearCurrent;
                            }
                            else
                            {
                                fiscalYears = fiscalYearAll;
                            }
                            balanceManager.AddRecord(fiscalYears, accFID, amount, amountFC, DebitCredit, false);

                            // A distinct credit account gets its own reversal, using the NBC
                            // amounts and the same DebitCredit flag. Its class picks its
                            // fiscal-year list the same way as for the main account.
                            if (accountCreditFID != -1 && accFID != accountCreditFID)
                            {
                                var accCredit_cost_profit = (TzAccountTypeEnum)parent.FindRow(
                                    TzTable.Accounts, TzAccountFilter.ID, accountCreditFID)
                                    [TzAccountFilter.accountClassFID].IntValue;
                                if (accCredit_cost_profit == TzAccountTypeEnum.Expense || accCredit_cost_profit == TzAccountTypeEnum.Revenue)
                                {
                                    fiscalYears = fiscalYearCurrent;
                                }
                                else
                                {
                                    fiscalYears = fiscalYearAll;
                                }

                                balanceManager.AddRecord(fiscalYears, accountCreditFID, amountNBC, amountNBCFC, DebitCredit, false);
                            }

                            // The VAT amount goes back off the posting's VAT account, as ImportPostings booked it.
                            int vatAccountFID = row_Posting[TzPostingFilter.VATAccountFID].IntValue;
                            // Only a posting with both a VAT code and a VAT account different from
                            // its main account gets this extra record.
                            if (row_Posting[TzPostingFilter.vatFID].IntValue != -1 && vatAccountFID != -1 && vatAccountFID != accFID)
                                balanceManager.AddRecord(BalanceFiscalYears(vatAccountFID, fiscalYearCurrent, fiscalYearAll), vatAccountFID,
                                    row_Posting[TzPostingFilter.VATAmount].DecimalValue, row_Posting[TzPostingFilter.VATFCAmount].DecimalValue, DebitCredit, false);
                        }
                    }
                }

                #region deleting invoice balance records
                // Invoice balances are left alone for balThisYearAfter transactions, whose
                // postings were selected without the invoice-balance fields.
                if (row_Transaction[TzTransactionFilter.transactionTypeFID].IntValue != (int)TzTransactionType.balThisYearAfter)
                {
                    // update or delete invoice balance
                    foreach (TzDataRow row_Posting in dt_Postings.Rows)
                    {

                        // Only postings that point to an invoice balance created by another
                        // transaction qualify. Postings from closing, opening-balance or
                        // invoice-balance-creation transactions are skipped.
                        if (row_Posting[TzPostingFilter.invoiceBalanceFID].GuidValue != Guid.Empty &&
                            row_Posting[TzPostingFilter.transactionFID].GuidValue != row_Posting[TzPostingFilter.invoiceBalanceFID].GuidValue &&
                            row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.closingTransaction &&
                            row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.balThisYearBefore &&
                            row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.balNextYearBefore &&
                            row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.createInvoiceBalance)
                        {
                            TzDataTable dt_InvoiceBalance = null;
                            dbm.Table = TzTable.InvoiceBalance;
                            dbm.SelFlt = dbm.SelFlt.All; // get all fields
                            // The invoice balance is looked up within the transaction's own fiscal
                            // year, and the first returned row is edited.
                            dbm.Criteria.Add(TzInvoiceBalanceFilter.invoiceBalanceID, TzSQLOperator.equal,
                                row_Posting[TzPostingFilter.invoiceBalanceFID].GuidValue);

                            dbm.Criteria.Add(TzInvoiceBalanceFilter.FiscalYearFID, TzSQLOperator.equal,
                                row_Transaction[TzTransactionFilter.fiscalYearFID].IntValue);
                            result = dbm.dbSelect(out dt_InvoiceBalance);
                            if (result != TzCommandError.noError)
                            {
                                return result;
                            }

                            // changing invoice balance
                            dbm.Table = TzTable.InvoiceBalance;
                            dbm.DataRow = dt_InvoiceBalance.Rows[0];
                            // The posting's side picks debit or credit. Posted transactions are
                            // taken off the booked amounts, and unposted ones off the newAmount
                            // fields.
                            if (row_Posting[TzPostingFilter.accountDC].BooleanValue)
                            {
                                if (row_Transaction[TzTransactionFilter.isPosted].BooleanValue)
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.amountDebit].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.amountDebit].DecimalValue -
                                        row_Posting[TzPostingFilter.amount].DecimalValue;

                                    dbm.DataRow[TzInvoiceBalanceFilter.amountDebitFC].Value =
                                    dbm.DataRow[TzInvoiceBalanceFilter.amountDebitFC].DecimalValue -
                                    row_Posting[TzPostingFilter.amountFC].DecimalValue;
                                }
                                else
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebit].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebit].DecimalValue -
                                        row_Posting[TzPostingFilter.amount].DecimalValue;

                                    dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebitFC].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebitFC].DecimalValue -
                                        row_Posting[TzPostingFilter.amountFC].DecimalValue;
                                }
                            }
                            else
                            {
                                if (row_Transaction[TzTransactionFilter.isPosted].BooleanValue)
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.amountCredit].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.amountCredit].DecimalValue -
                                        row_Posting[TzPostingFilter.amount].DecimalValue;

                                    dbm.DataRow[TzInvoiceBalanceFilter.amountCreditFC].Value =
                                   dbm.DataRow[TzInvoiceBalanceFilter.amountCreditFC].DecimalValue -
                                   row_Posting[TzPostingFilter.amountFC].DecimalValue;
                                }
                                else
                                {
                                    dbm.DataRow[TzInvoiceBalanceFilter.newAmountCredit].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.newAmountCredit].DecimalValue -
                                        row_Posting[TzPostingFilter.amount].DecimalValue;

                                    dbm.DataRow[TzInvoiceBalanceFilter.newAmountCreditFC].Value =
                                        dbm.DataRow[TzInvoiceBalanceFilter.newAmountCreditFC].DecimalValue -
                                        row_Posting[TzPostingFilter.amountFC].DecimalValue;
                                }
                            }

                            // if invoice balance is zero then delete invoice balance
                            if (dbm.DataRow[TzInvoiceBalanceFilter.amountDebit].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.amountDebitFC].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.amountCredit].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.amountCreditFC].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebit].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.newAmountDebitFC].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.newAmountCredit].DecimalValue == 0 &&
                                dbm.DataRow[TzInvoiceBalanceFilter.newAmountCreditFC].DecimalValue == 0)
                            {
                                dbm.Criteria.Add(TzInvoiceBalanceFilter.ID, TzSQLOperator.equal,
                                    dt_InvoiceBalance.Rows[0].Guid);
                                result = dbm.dbDelete();
                                if (result != TzCommandError.noError)
                                {
                                    return result;
                                }
                                continue;
                            }

                            // Searches for the one remaining posting that still refers to this
                            // invoice balance and person role. It must come from another
                            // transaction and not from an invoice transaction. Sorting by invoice
                            // date descending makes it the latest such posting.
                            TzDataTable dt_NextPosting = null;
                            // find next posting for invoice balance
                            dbm.Table = TzTable.Postings;
                            dbm.TopValue = 1;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.transactionFID;
                            dbm.Criteria.Add(TzPostingFilter.invoiceBalanceCreation, TzSQLOperator.unequal, (int)TzTransactionType.closingTransaction);
                            dbm.Criteria.Add(TzPostingFilter.invoiceBalanceCreation, TzSQLOperator.unequal, (int)TzTransactionType.balNextYearBefore);
                            dbm.Criteria.Add(TzPostingFilter.invoiceBalanceCreation, TzSQLOperator.unequal, (int)TzTransactionType.balThisYearBefore);
                            dbm.Criteria.Add(TzPostingFilter.invoiceBalanceFID, TzSQLOperator.equal,
                                dt_InvoiceBalance.Rows[0][TzInvoiceBalanceFilter.invoiceBalanceID].GuidValue);
                            dbm.Criteria.Add(TzPostingFrnFilter.invoicePersonRoleFID, TzSQLOperator.equal,
                                dt_InvoiceBalance.Rows[0][TzInvoiceBalanceFilter.invoicePersonRoleFID].IntValue);
                            dbm.Criteria.Add(TzPostingFilter.invoiceBalanceFID, TzSQLOperator.unequal, TzPostingFilter.transactionFID);
                            dbm.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.unequal, row_Posting[TzPostingFilter.transactionFID].Value);
                            dbm.Criteria.Add(TzPostingFrnFilter.invoiceTransaction, TzSQLOperator.equal, false);
                            dbm.Order.Add(TzPostingFrnFilter.orderInvoiceDate, SortOrder.Descending);
                            result = dbm.dbSelect(out dt_NextPosting);
                            if (result != TzCommandError.noError)
                            {
                                return result;
                            }

                            dbm.Table = TzTable.InvoiceBalance;
                            dbm.DataRow = dt_InvoiceBalance.Rows[0];
                            // lastPostingFID points to that posting's transaction, or becomes
                            // Guid.Empty when no other posting is left.
                            if (dt_NextPosting.Rows.Count > 0)
                            {
                                dbm.DataRow[TzInvoiceBalanceFilter.lastPostingFID].Value =
                                    dt_NextPosting.Rows[0][TzPostingFilter.transactionFID].Value;
                            }
                            else
                            {
                                dbm.DataRow[TzInvoiceBalanceFilter.lastPostingFID].Value = Guid.Empty;
                            }
                            // XOR on the full filter writes every field except the row ID, the
                            // invoice-balance ID and the person role, which identify the row.
                            dbm.UpdFlt = dbm.UpdFlt.All
                                ^ TzInvoiceBalanceFilter.ID
                                ^ TzInvoiceBalanceFilter.invoiceBalanceID
                                ^ TzInvoiceBalanceFilter.invoicePersonRoleFID;
                            dbm.Criteria.Add(TzInvoiceBalanceFilter.ID, TzSQLOperator.equal,
                                dt_InvoiceBalance.Rows[0].Guid);
                            result = dbm.dbUpdate();
                            if (result != TzCommandError.noError)
                            {
                                return result;
                            }
                        }
                    }
                }
                #endregion
            }

            // physical delete
            if (physicallyRemove)
            {
                dbm.Table = TzTable.Postings;
                dbm.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.equal, tranGuid);
                result = dbm.dbDelete();
                return result;
            }
            return result;
        }

        #region private definition methods
        /// <summary>
        /// Returns the fiscal year whose inclusive date range contains the document's date, with
        /// the time of day dropped. Zero matches or more than one (overlapping years) return null.
        /// </summary>
        private TzDataRow GetFiscalYear(DateTime docDate)
        {
            string str_date = "#" + docDate.Date.ToString("d", CultureInfo.InvariantCulture) + "#";
            DataRow[] dr_FY = dt_FiscalYears.Select(
                fyDateUntil_name + " >= " + str_date + " AND " + fyDateFrom_name + " <= " + str_date);
            if (dr_FY != null && dr_FY.Length == 1)
            {
                return new TzDataRow(dr_FY[0]);
            }
            return null;
        }

        /// <summary>
        /// Filters the cached postings by transaction Guid, ordered by postingIndex when that
        /// column is loaded. DataViewRowState.CurrentRows leaves out rows deleted in the table. A
        /// table that was never loaded gives an empty array.
        /// </summary>
        private DataRow[] GetPostings(Guid transactionFID)
        {
            if (dt_Postings != null)
            {
                if (dt_Postings.Columns.Contains(postingIndex_name))
                {
                    return dt_Postings.Select(
                        transactionFID_name + " = '" + transactionFID + "'", postingIndex_name + " ASC",
                        DataViewRowState.CurrentRows);
                }
                else
                {
                    return dt_Postings.Select(
                    transactionFID_name + " = '" + transactionFID + "'", "", DataViewRowState.CurrentRows);
                }
            }
            else
            {
                return new DataRow[0];
            }
        }

        /// <summary>
        /// Succeeds only when exactly one current row has that ID; no match and duplicates both
        /// return false with a null row.
        /// </summary>
        private bool GetTransaction(Guid transactionID, out DataRow dr_Transaction)
        {
            dr_Transaction = null;
            if (dt_Transactions != null)
            {
                var dr_Transactions = dt_Transactions.Select(
                    transactionID_name + " = '" + transactionID + "'", "",
                    DataViewRowState.CurrentRows);
                if (dr_Transactions != null && dr_Transactions.Length == 1)
                {
                    dr_Transaction = dr_Transactions[0];
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same exactly-one-match rule as GetTransaction, over dt_Invoices.
        /// </summary>
        private bool GetInvoice(Guid invoiceID, out DataRow dr_Invoice)
        {
            dr_Invoice = null;
            if (dt_Invoices != null)
            {
                var dr_Invoices = dt_Invoices.Select(
                    invoiceID_name + " = '" + invoiceID + "'", "", DataViewRowState.CurrentRows);
                if (dr_Invoices != null && dr_Invoices.Length == 1)
                {
                    dr_Invoice = dr_Invoices[0];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches by invoice number and person role instead of ID, and returns the first of any
        /// number of matches. Sorting isDeleted ascending and then modifyDate descending puts
        /// non-deleted rows first, and among them the most recently modified.
        /// </summary>
        private bool GetInvoiceExt(TzDataRow invoice, out DataRow dr_Invoice)
        {
            dr_Invoice = null;
            if (dt_Invoices != null)
            {
                dr_Invoice = dt_Invoices.Select(
                    $"invoiceNum='{invoice[TzInvoiceFilter.invoiceNum].IntValue}' AND personRoleFID='{invoice[TzInvoiceFilter.persRoleFID].IntValue}'",
                    "isDeleted ASC, modifyDate DESC",
                    DataViewRowState.CurrentRows).FirstOrDefault();
                return dr_Invoice != null;
            }
            return false;
        }

        /// <summary>
        /// Uses the same exactly-one-match rule, over dt_Payments.
        /// </summary>
        private bool GetPayment(Guid paymentID, out DataRow dr_Payment)
        {
            dr_Payment = null;
            if (dt_Payments != null)
            {
                var dr_Payments = dt_Payments.Select(
                    paymentID_name + " = '" + paymentID + "'", "", DataViewRowState.CurrentRows);
                if (dr_Payments != null && dr_Payments.Length == 1)
                {
                    dr_Payment = dr_Payments[0];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same exactly-one-match rule, over dt_PaymentRuns.
        /// </summary>
        private bool GetPaymentRun(Guid paymentRunID, out DataRow dr_PaymentRun)
        {
            dr_PaymentRun = null;
            if (dt_PaymentRuns != null)
            {
                var dr_PaymentRuns = dt_PaymentRuns.Select(
                    paymentRunID_name + " = '" + paymentRunID + "'", "", DataViewRowState.CurrentRows);
                if (dr_PaymentRuns != null && dr_PaymentRuns.Length == 1)
                {
                    dr_PaymentRun = dr_PaymentRuns[0];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the IDs of every fiscal year ending on or after the date, earliest end first.
        /// That is the year containing the date plus all later ones, which is where a balance-sheet
        /// change carries forward.
        /// </summary>
        private void CreateFiscalYearList(ArrayList list, DateTime date)
        {
            string str_date = "#" + date.Date.ToString("d", CultureInfo.InvariantCulture) + "#";
            var dr_FYs = dt_FiscalYears.Select(fyDateUntil_name + " >= " + str_date, fyDateUntil_name + " ASC");
            foreach (var dr_FY in dr_FYs)
            {
                TzDataRow row_FY = new TzDataRow(dr_FY);
                list.Add(row_FY.ID);
            }
        }

        /// <summary>
        /// Records an old-to-new ID mapping and counts it in the protocol. Hashtable.Add throws on
        /// a key already present, which becomes duplicateKeyError with the counter unchanged. A
        /// null table is a no-op that reports noError.
        /// </summary>
        private TzCommandError AddElement(TzErrorProtocol errProtocol, Hashtable hash, object oldID, object newID)
        {
            TzCommandError result = TzCommandError.noError;
            if (hash != null)
            {
                try
                {
                    hash.Add(oldID, newID);
                    errProtocol.counter++;
                }
                catch (System.Exception)
                {
                    return TzCommandError.duplicateKeyError;
                }
            }
            return result;
        }

        /// <summary>Whether the client's database holds the transaction of that key.</summary>
        private bool IsStoredTransaction(Guid transactionID)
        {
            int count = 0;
            dbm.Table = TzTable.Transaction;
            dbm.Criteria.Add(TzTransactionFilter.ID, TzSQLOperator.Equal, transactionID, true);
            // A failed count is reported as false, the same as an absent transaction.
            return dbm.dbCount(out count) == TzCommandError.None && count > 0;
        }

        /// <summary>
        /// Sets shouldNeverBeVisible on the transaction's postings. The extra criterion updates
        /// only rows whose flag currently has the opposite value.
        /// </summary>
        private TzCommandError SetPostingsVisibility(Guid transactionFID, bool isInvisible)
        {
            TzCommandError result = TzCommandError.noError;
            dbm.Table = TzTable.Postings;
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzPostingFilter.shouldNeverBeVisible;
            dbm.DataRow[TzPostingFilter.shouldNeverBeVisible].Value = isInvisible;
            dbm.Criteria.Add(TzPostingFilter.shouldNeverBeVisible, TzSQLOperator.equal, !isInvisible);
            dbm.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.equal, transactionFID);
            int count = 0;
            result = dbm.dbUpdate(out count);
            return result;
        }

        /// <summary>
        /// Checks a stored link row against the expected pair. Its stored origin must equal
        /// linkedTransactionFID, and its stored link target must equal originTransactionFID. On a
        /// mismatch, that transaction's postings are made visible, a routing error is logged, and
        /// the link is deleted. A consistent link is deleted too, unless leave is set.
        /// </summary>
        private TzCommandError TransactionLinkProcessing(TzDataRow row_Old, Guid linkedTransactionFID, Guid originTransactionFID, bool leave, ref bool removed)
        {
            TzCommandError result = TzCommandError.noError;
            removed = false;
            // invalid link !!!!
            bool doRemove = true;
            Guid dbOriginTransactionFID = row_Old[TzTransactionLinkFilter.originTransactionFID].GuidValue;
            Guid dbLinkedTransactionFID = row_Old[TzTransactionLinkFilter.linkTransactionFID].GuidValue;
            if (dbOriginTransactionFID != linkedTransactionFID)
            {
                // Passing false clears shouldNeverBeVisible, so the postings of the mismatched
                // transaction show again.
                result = SetPostingsVisibility(dbOriginTransactionFID, false);
                if (result != TzCommandError.noError)
                {
                    return result;
                }

                result = AddError(transactionErrors, new TzErrorItem(TzCommandError.routingError, row_Old));
                if (result != TzCommandError.noError)
                {
                    return result;
                }
            }
            else if (dbLinkedTransactionFID != originTransactionFID)
            {
                result = SetPostingsVisibility(dbLinkedTransactionFID, false);
                if (result != TzCommandError.noError)
                {
                    return result;
                }

                result = AddError(transactionErrors, new TzErrorItem(TzCommandError.routingLinkError, row_Old));
                if (result != TzCommandError.noError)
                {
                    return result;
                }
            }
            else if (leave)
            {
                doRemove = false;
            }
            // removed is set only after the link row's delete succeeds; any earlier error returns
            // with it still false.
            if (doRemove)
            {
                dbm.Table = TzTable.TransactionLinks;
                dbm.Criteria.Add(TzTransactionLinkFilter.linkID, TzSQLOperator.equal, row_Old.Guid);
                result = dbm.dbDelete();
                if (result != TzCommandError.noError)
                {
                    return result;
                }
                removed = true;
            }
            return result;
        }
        #endregion
    }
}
