/*
 * Builds foreign-currency valuation data for a client's bookkeeping and runs related maintenance
 * commands. Each method takes the client connection TZ_CI and returns a TzCommandError; any result
 * other than NoError ends the method at once. GetValuation selects debtor and creditor accounts
 * kept in a currency other than the client's default and adds their period balances. It revalues
 * the foreign balances at the chosen rates and assigns a profit or loss account to each
 * difference; accounts flagged as payment accounts are valued through their open invoices instead.
 * The other methods either add tables to the client's output or write corrections back to the
 * database. Methods that run several queries reuse one TzDBManager, setting Table and filters
 * before each select.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;

using IxtaVik;


namespace JalraRex
{
    internal partial class OnAT : TransactionCommon
    {
        /// <summary>
        /// Get the data for valuation.
        /// </summary>
        internal static TzCommandError GetValuation(TzNetClient TZ_CI, DateTime valuationDate, bool useDailyRates, ref DataTable dtValuationAccount, ref DataTable dtValuationInvoices)
        {
            // Both ref tables are replaced. If the method returns early after the account select,
            // dtValuationAccount already holds the rows read so far.
            TzCommandError retVal = TzCommandError.NoError;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            DataTable dtClient = null;

            // get the default currency for the client
            dbManager.Table = TzTable.Kci_Client;
            // Only the default currency field of the caller's client row is selected; Rows[0]
            // below expects this select to return that row.
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
            dbManager.Criteria.Add(TzIsDefaultFilter.clientID, TzSQLOperator.equal, TZ_CI.ClientID);

            retVal = dbManager.dbSelect(out dtClient);

            if (retVal != TzCommandError.NoError) return retVal;

            // Accounts kept in this currency need no revaluation, so the account query below
            // excludes it.
            int defaultCurrencyFID = (int)dtClient.Rows[0]["isDefaultCurrencyFID"];

            // get the accounts
            dbManager.Table = TzTable.Kci_Account;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzAccountFilter.accountID |
                TzAccountFilter.currencyFID |
                TzAccountFilter.accName |
                TzAccountFilter.accSubDescr |
                TzAccountFilter.accTypeFID;

            // These foreign fields bring in the rate, unit, starting and year balances and the
            // profit and loss accounts. The loop below reads all of them by column name, so
            // removing one breaks that loop.
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                TzAccountFrnFilter.accTypeFID |
                TzAccountFrnFilter.accTypeName |
                TzAccountFrnFilter.currencyFID |
                TzAccountFrnFilter.currencyCode |
                TzAccountFrnFilter.currencyRate |
                TzAccountFrnFilter.currencyUnit |
                TzAccountFrnFilter.startingBalance |
                TzAccountFrnFilter.startingBalanceFC |
                TzAccountFrnFilter.profitCurrencyAccountFID |
                TzAccountFrnFilter.profitCurrencyAccountCode |
                TzAccountFrnFilter.lossCurrencyAccountFID |
                TzAccountFrnFilter.lossCurrencyAccountCode |
                TzAccountFrnFilter.YearBalance | TzAccountFrnFilter.YearBalanceFC | TzAccountFrnFilter.isPaymentAccount;

            // Ties the year-dependent foreign fields of this select to the previous fiscal year
            // rather than the current one.
            dbManager.SetParam(TzFieldParam.FiscalYearID, TZ_CI.PreviousFiscalYearID);

            dbManager.Criteria.Add(TzAccountFrnFilter.clientFID, TzSQLOperator.equal, TZ_CI.ClientID);
            dbManager.Criteria.Add(TzAccountFilter.isUserAccount, TzSQLOperator.equal, true);
            // The criteria combine as: client matches AND user account AND currency differs from
            // the default AND (Debitoren OR Kreditoren). The operator set before BeginGroup joins
            // the whole group with AND, and the one set inside joins its two terms with OR.
            dbManager.Criteria.Add(TzAccountFilter.currencyFID, TzSQLOperator.notEqual, defaultCurrencyFID);
            dbManager.Criteria.GroupOperator(TzSQLGroupOperator.AND);
            dbManager.Criteria.BeginGroup();
            dbManager.Criteria.Add(TzAccountFilter.accTypeFID, TzSQLOperator.equal, (int)TzAccountTypeEnum.Debitoren);
            dbManager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
            dbManager.Criteria.Add(TzAccountFilter.accTypeFID, TzSQLOperator.equal, (int)TzAccountTypeEnum.Kreditoren);
            dbManager.Criteria.EndGroup();

            retVal = dbManager.dbSelect(out dtValuationAccount);

            if (retVal != TzCommandError.NoError) return retVal;

            // These are initial values only; GetDates overwrites both through ref with the period
            // bounds used by the balance and rate queries.
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;

            retVal = SQLTransaction.GetDates(TZ_CI, ref startDate, ref endDate);

            if (retVal != TzCommandError.NoError) return retVal;

            // balance list
            string accountList = SQLTransaction.TableRowsToList(dtValuationAccount, "accountID");

            // An empty account list is replaced by -1 so the balance query always receives at
            // least one ID.
            if (accountList.Trim() == string.Empty) accountList = "-1";

            // dtBalance receives balance and balanceFC per account for the span from startDate to
            // one day after valuationDate. The account loop looks up each account's row in it by
            // accountID.
            DataTable dtBalance = null;

            // account valuation is always for the previous fiscal year
            retVal = Account.SelectAccountsBalanceByDate(TZ_CI, ref dtBalance, startDate, valuationDate.AddDays(1), true, true, accountList, -1);

            if (retVal != TzCommandError.NoError) return retVal;

            // for rates
            DataTable dtRates = null;
            dbManager.Table = TzTable.Kci_CurrencyRate;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzCurrencyRateFilter.currencyRate |
                TzCurrencyRateFilter.currencyFID |
                TzCurrencyRateFilter.dateFrom;

            // Rate rows are limited to dates from startDate up to the earlier of valuationDate and
            // endDate, and to the currencies of the selected accounts. The newest rate per
            // currency in that window can then be picked in the loop.
            dbManager.Criteria.Add(TzCurrencyRateFilter.dateFrom, TzSQLOperator.lessOrEqualThan, valuationDate);
            dbManager.Criteria.Add(TzCurrencyRateFilter.dateFrom, TzSQLOperator.greaterOrEqualThan, startDate);
            dbManager.Criteria.Add(TzCurrencyRateFilter.dateFrom, TzSQLOperator.lessOrEqualThan, endDate);
            dbManager.Criteria.Add(TzCurrencyRateFilter.currencyFID, TzSQLOperator.inList, SQLTransaction.TableColumnToArray(dtValuationAccount, TzAccountFilter.currencyFID));

            retVal = dbManager.dbSelect(out dtRates);
            if (retVal != TzCommandError.NoError) return retVal;

            dtValuationAccount.TableName = "ValuationAccount";

            // calBalance holds the foreign balance revalued at the current rate and difference
            // holds the gain or loss. currencyAccountFID and currencyAccountCode name the profit
            // or loss account that takes it.
            dtValuationAccount.Columns.Add("calBalance", typeof(decimal));
            dtValuationAccount.Columns.Add("difference", typeof(decimal));
            dtValuationAccount.Columns.Add("currencyAccountFID", typeof(decimal));
            dtValuationAccount.Columns.Add("currencyAccountCode", typeof(string));
            // Collects the IDs of accounts flagged isPaymentAccount. These are valued through
            // their invoices rather than their total balance, and the list also filters the
            // invoice query.
            IList paymentAccounts = new ArrayList();

            // Rows are removed inside this loop, so after each RemoveAt the index is stepped back
            // to visit the row that moved into the freed position.
            for (int r = 0; r < dtValuationAccount.Rows.Count; r++)
            {
                DataRow row = dtValuationAccount.Rows[r];

                // Balance etc from global balance table
                // note: if rates should not be taken from their last day (because we used operational days) then we need to find them
                if (useDailyRates)
                {
                    // With useDailyRates, the newest rate row for the account's currency (sorted
                    // by dateFrom descending) replaces the account's rate. If no rate falls in the
                    // window, the rate from the account query stays.
                    DataRow[] rates = dtRates.Select("currencyFID = " + (int)row["currencyFID"], "dateFrom DESC");
                    if (rates.Length > 0)
                        row["currencyRate"] = rates[0]["rate"];
                }

                DataRow[] balanceRow = dtBalance.Select("accountID = " + (int)row["accountID"]);

                // correct the starting balances with the fiscal year used for the valuation
                if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
                {
                    if (((TzAccountTypeEnum)row["accTypeFID"]) == TzAccountTypeEnum.Debitoren || ((TzAccountTypeEnum)row["accTypeFID"]) == TzAccountTypeEnum.Kreditoren)
                    {
                        row["balance"] = (decimal)row["balance"] + (decimal)balanceRow[0]["balance"];
                        row["balanceFC"] = (decimal)row["balanceFC"] + (decimal)balanceRow[0]["balanceFC"];
                    }
                    else
                    {
                        row["balance"] = (decimal)balanceRow[0]["balance"];
                        row["balanceFC"] = (decimal)balanceRow[0]["balanceFC"];
                    }
                }
                else
                {
                    row["balance"] = (decimal)row["startingBalance"] + (decimal)balanceRow[0]["balance"];
                    row["balanceFC"] = (decimal)row["startingBalanceFC"] + (decimal)balanceRow[0]["balanceFC"];
                }

                // calculate new amount
                row["calBalance"] = TzFormat.CalcAmount((decimal)row["balanceFC"], (decimal)row["currencyRate"], (decimal)row["currencyUnit"], TZ_CI.isKCSwissRounded);

                // For Debitoren and Sachkonto, difference = calBalance - balance; for other types
                // it is the reverse. Example: balance 1080 and calBalance 1100 give +20 for a
                // debtor and -20 for a creditor.
                decimal diff = 0m;
                if (((TzAccountTypeEnum)row["accTypeFID"]) == TzAccountTypeEnum.Debitoren || ((TzAccountTypeEnum)row["accTypeFID"]) == TzAccountTypeEnum.Sachkonto)
                    diff = (decimal)row["calBalance"] - (decimal)row["balance"];
                else
                    diff = (decimal)row["balance"] - (decimal)row["calBalance"];

                // add difference
                row["difference"] = diff;

                // add profit/loss account
                if (diff >= 0)
                {
                    // A difference of zero or more goes to the profit account and a negative one
                    // to the loss account. In the example above, the debtor uses the profit
                    // account and the creditor the loss account.
                    row["currencyAccountFID"] = row["profitCurrencyAccountFID"];
                    row["currencyAccountCode"] = row["profitCurrencyAccountCode"];
                }
                else
                {
                    row["currencyAccountFID"] = row["lossCurrencyAccountFID"];
                    row["currencyAccountCode"] = row["lossCurrencyAccountCode"];
                }

                // Payment accounts stay whatever their difference, since their invoices are valued
                // separately. Other accounts are dropped when balance and calBalance agree to two
                // decimals: 1100.004 against 1100.00 rounds to 0.00, so that row is removed.
                if ((bool)row["isPaymentAccount"])
                {
                    paymentAccounts.Add((int)row["accountID"]);
                }
                else
                {
                    // remove account if amounts do not differ
                    if (decimal.Round((decimal)row["balance"] - (decimal)row["calBalance"], 2) == 0)
                    {
                        dtValuationAccount.Rows.RemoveAt(r);
                        --r;
                    }
                }
            }

            // open invoices
            TzFilter filter1 = TzFilter.EmptyFilter |
                TzInvoiceFilter.transactionID |
                TzInvoiceFilter.accountFID |
                TzInvoiceFilter.paymentDate |
                TzInvoiceFilter.valuationBalance |
                TzInvoiceFilter.valuationBalanceFC;

            // filter1 selects the invoice's own columns and filter2 the joined currency, payment
            // terms and account fields. The loops below read accountFID and the two valuation
            // balance columns from the result.
            TzFilter filter2 = TzFilter.EmptyFilter |
                TzInvoiceFrnFilter.vatCurrencyFID |
                TzInvoiceFrnFilter.vatCurrencyCode |
                TzInvoiceFrnFilter.accPaymentTermsFID |
                TzInvoiceFrnFilter.accTypeFID |
                TzInvoiceFrnFilter.accCode |
                TzInvoiceFrnFilter.accName;

            // if no account is defined as a payment terms account, get all accounts
            if (paymentAccounts.Count == 0)
            {
                // Without payment accounts no criteria-based select runs; the table comes from
                // TzDataTable.Export over Kci_Invoice with the combined column filters.
                dtValuationInvoices = new TzDataTable(TzTable.Kci_Invoice).Export(TzFilter.EmptyFilter | filter1 | filter2);
            }
            else
            {
                dbManager.Table = TzTable.Kci_Invoice;
                dbManager.SelFlt = filter1;
                dbManager.FrnFlt = filter2;
                // Invoices qualify when dated on or before the valuation date, belong to payment
                // terms listed in paymentAccounts, are not accruals and have a non-zero currency
                // FID or code. Results are ordered by payment date.
                dbManager.Criteria.Add(TzInvoiceFilter.invoiceDate, TzSQLOperator.lessOrEqualThan, valuationDate);
                dbManager.Criteria.Add(TzInvoiceFrnFilter.accPaymentTermsFID, TzSQLOperator.inList, paymentAccounts);
                dbManager.Criteria.Add(TzInvoiceFilter.accruals, TzSQLOperator.equal, false);
                dbManager.Criteria.BeginGroup();
                dbManager.Criteria.Add(TzInvoiceFrnFilter.vatCurrencyFID, TzSQLOperator.notEqual, 0);
                dbManager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                dbManager.Criteria.Add(TzInvoiceFrnFilter.vatCurrencyCode, TzSQLOperator.notEqual, 0);
                dbManager.Criteria.EndGroup();
                dbManager.Order.Add(TzInvoiceFilter.paymentDate);

                // Supplies the valuation date as the DATE1 parameter of the invoice select, in
                // addition to the criteria above.
                dbManager.SetParam(TzFieldParam.DATE1, valuationDate);

                retVal = dbManager.dbSelect(out dtValuationInvoices);

                if (retVal != TzCommandError.NoError) return retVal;
            }

            dtValuationInvoices.TableName = "ValuationInvoices";
            // Renaming the valuation columns to balance and balanceFC gives invoices the same
            // column names as accounts; the revaluation and difference code below reads those
            // names.
            dtValuationInvoices.Columns["valuationBalance"].ColumnName = "balance";
            dtValuationInvoices.Columns["valuationBalanceFC"].ColumnName = "balanceFC";
            dtValuationInvoices.Columns.Add("difference", typeof(decimal));
            dtValuationInvoices.Columns.Add("calBalance", typeof(decimal));
            dtValuationInvoices.Columns.Add("currencyAccountFID", typeof(int));
            dtValuationInvoices.Columns.Add("currencyAccountCode", typeof(string));

            for (int r = 0; r < dtValuationInvoices.Rows.Count; r++)
            {
                DataRow row = dtValuationInvoices.Rows[r];

                // Each invoice is revalued with the rate and unit of its account row in
                // dtValuationAccount, so a daily rate chosen in the account loop applies to its
                // invoices too.
                DataRow[] rates = dtValuationAccount.Select("accountID = " + (int)row["accountFID"]);

                // calculate new amount
                row["calBalance"] = TzFormat.CalcAmount((decimal)row["balanceFC"], (decimal)rates[0]["currencyRate"], (decimal)rates[0]["currencyUnit"], TZ_CI.isKCSwissRounded);

                // remove amounts that do not differ
                if (decimal.Round((decimal)row["balance"] - (decimal)row["calBalance"], 2) == 0)
                {
                    // Invoices whose stored and revalued balances agree to two decimals are
                    // dropped, with the index stepped back as in the account loop.
                    dtValuationInvoices.Rows.RemoveAt(r);
                    --r;
                }
            }

            // for the payment accounts, calculate the foreign currency amount due
            // ignore the others
            for (int a = 0; a < dtValuationAccount.Rows.Count; a++)
            {
                // Only payment accounts are processed here. Each of their invoices gets a
                // difference, using the account's type and the same sign rule as the account loop,
                // and the account's profit or loss account.
                DataRow account = dtValuationAccount.Rows[a];

                if ((bool)account["isPaymentAccount"])
                {
                    DataRow[] invoices = dtValuationInvoices.Select("accountFID = " + (int)account["accountID"]);

                    foreach (DataRow invoice in invoices)
                    {
                        // calculate new add difference, etc
                        decimal diff =
                            ((TzAccountTypeEnum)account["accTypeFID"]) == TzAccountTypeEnum.Debitoren || ((TzAccountTypeEnum)account["accTypeFID"]) == TzAccountTypeEnum.Sachkonto ?
                            (decimal)invoice["calBalance"] - (decimal)invoice["balance"] :
                            (decimal)invoice["balance"] - (decimal)invoice["calBalance"];

                        // add difference
                        invoice["difference"] = diff;

                        // add profit/loss account
                        if (diff >= 0)
                        {
                            invoice["currencyAccountFID"] = account["profitCurrencyAccountFID"];
                            invoice["currencyAccountCode"] = account["profitCurrencyAccountCode"];
                        }
                        else
                        {
                            invoice["currencyAccountFID"] = account["lossCurrencyAccountFID"];
                            invoice["currencyAccountCode"] = account["lossCurrencyAccountCode"];
                        }
                    }

                    // A payment account with no invoice left after filtering is removed from the
                    // account table; the index is stepped back so the next account is not skipped.
                    if (invoices.Length == 0)
                    {
                        dtValuationAccount.Rows.RemoveAt(a);
                        --a;
                    }
                }
            }

            // On success, accounts carry their own difference, or for payment accounts, their
            // invoices carry the differences.
            return TzCommandError.NoError;
        }


        internal static TzCommandError GetValuationData(TzNetClient TZ_CI)
        {
            // Adds two tables to the client's output in this order: the current fiscal year's
            // number ranges with the fiscal year description, then the default texts of type
            // AccountValuationText. An error on the first stops before the texts are read.
            TzCommandError retVal = TzCommandError.NoError;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            DataTable dtNumberRange = null;

            // number ranges
            dbManager.Table = TzTable.Kci_NumRange;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                TzNumRangeFrnFilter.fiscalYearDescr;

            dbManager.Criteria.Add(TzNumRangeFilter.fiscalYearFID, TzSQLOperator.equal, TZ_CI.FiscalYearID);

            retVal = dbManager.dbSelect(out dtNumberRange);

            if (retVal != TzCommandError.NoError) return retVal;

            // add to TZ_CI
            TZ_CI.AddOutTable(dtNumberRange, null, true);

            // default texts
            DataTable dtReversalText = null;
            // dtReversalText is filled through ref; the texts are selected by the
            // AccountValuationText type.
            retVal = OnDefaultText.GetTextByType(TZ_CI, TzJokerType.AccountValuationText, ref dtReversalText, -1);

            if (retVal != TzCommandError.NoError) return retVal;

            TZ_CI.AddOutTable(dtReversalText, null, true);

            return TzCommandError.NoError;
        }

        internal static TzCommandError RecalculateCOABalances(TzNetClient TZ_CI)
        {
            // In debug mode the client's balances are compared first, and any result other than
            // NoError ends the method before UpdateClientBalance runs.
            TzCommandError retVal = TzCommandError.NoError;

            if (TzTypesSettings.isDebugMode)
            {
                retVal = new TzBalanceRecalculator(TZ_CI).Compare(TZ_CI.ClientID);

                if (retVal != TzCommandError.NoError) return retVal;
            }

            bool balanceChanged;

            retVal = new TzBalanceRecalculator(TZ_CI).UpdateClientBalance(TZ_CI.ClientID, out balanceChanged);

            if (retVal != TzCommandError.NoError) return retVal;

            // The caller receives a one-row table named Result whose changed column carries the
            // balanceChanged flag from UpdateClientBalance.
            DataTable dtResult = new DataTable("Result");
            dtResult.Columns.Add("changed", typeof(bool));

            dtResult.Rows.Add(dtResult.NewRow());
            dtResult.Rows[0]["changed"] = balanceChanged;

            TZ_CI.AddOutTable(dtResult, null, true);

            return TzCommandError.NoError;
        }

        internal static TzCommandError bllGetWrongValuationPostings(TzNetClient TZ_CI)
        {
            // Works in two steps: first the distinct transaction IDs that hold matching
            // foreign-currency postings, then every posting of those transactions with joined
            // descriptive fields. The result is added to the output ordered by account code,
            // transaction date and VAT.
            TzCommandError retVal = TzCommandError.NoError;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            // first get the account currency
            TzDataTable dtClient = null;
            dbManager.Table = TzTable.Kci_Client;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzIsDefaultFilter.IsDefaultCurrencyFID;
            dbManager.Criteria.Add(TzIsDefaultFilter.clientID, TzSQLOperator.equal, TZ_CI.ClientID);

            retVal = dbManager.dbSelect(out dtClient);

            if (retVal != TzCommandError.NoError) return retVal;

            // now get all postings that are
            // - foreign currency
            // - have a foreign amount (<> 0)
            // - are fully valued (fcAmount = fcValuatedAmount)
            // - are not in account currency

            DataTable dtWithForeignCurrencyTransaction = null;

            dbManager.Table = TzTable.Kci_Posting;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzPostingFilter.transactionFID;
            dbManager.Criteria.Add(TzPostingFilter.hasForeignCurrency, TzSQLOperator.equal, 1);
            // Compares fcAmount with the fcValuatedAmount column, so only postings whose foreign
            // amount equals its valued amount match.
            dbManager.Criteria.Add(TzPostingFilter.fcAmount, TzSQLOperator.equal, TzPostingFilter.fcValuatedAmount);
            dbManager.Criteria.Add(TzPostingFilter.fcAmount, TzSQLOperator.notEqual, 0);
            // Excludes postings whose joined currency is the client's default currency.
            dbManager.Criteria.Add(TzPostingFrnFilter.currencyFID, TzSQLOperator.notEqual, dtClient.Rows[0][TzIsDefaultFilter.IsDefaultCurrencyFID].IntValue);
            dbManager.Criteria.Add(TzPostingFrnFilter.clientFID, TzSQLOperator.equal, TZ_CI.ClientID);

            // With only transactionFID selected, the distinct select yields each transaction once
            // even when several of its postings match.
            retVal = dbManager.dbSelectDistinct(out dtWithForeignCurrencyTransaction);

            if (retVal != TzCommandError.NoError) return retVal;

            // first get all transactions in which at least one account has a different currency than the client
            var transactionIDs = SQLTransaction.TableColumnToArray(dtWithForeignCurrencyTransaction, TzPostingFilter.transactionFID);

            // Keeps the IN list of the next select non-empty when no transaction matched.
            if (transactionIDs.Count == 0) transactionIDs.Add(Guid.Empty);

            DataTable dtResult = null;
            dbManager.Table = TzTable.Kci_Posting;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                TzPostingFrnFilter.connNumber2 |
                TzPostingFrnFilter.transactionDescr |
                TzPostingFrnFilter.currencyRate |
                TzPostingFrnFilter.currencyCode |
                TzPostingFrnFilter.accName |
                TzPostingFrnFilter.transactionDate |
                TzPostingFrnFilter.invoiceFID |
                TzPostingFrnFilter.invoiceNumber |
                TzPostingFrnFilter.invoiceDate |
                TzPostingFrnFilter.paymentFID |
                TzPostingFrnFilter.paymentDate |
                TzPostingFrnFilter.logicalDateDescr |
                TzPostingFrnFilter.paymentNumber |
                TzPostingFrnFilter.vatCode;

            // All postings of the found transactions are returned, not only the matching ones, so
            // whole transactions can be inspected.
            dbManager.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.inList, transactionIDs);

            dbManager.Order.Add(TzPostingFrnFilter.accCode);
            dbManager.Order.Add(TzPostingFrnFilter.transactionDate);
            dbManager.Order.Add(TzPostingFilter.vatFID);

            retVal = dbManager.dbSelect(out dtResult);

            if (retVal != TzCommandError.NoError) return retVal;

            TZ_CI.AddOutTable(dtResult, null, true);

            return retVal;
        }

        internal static TzCommandError bllUpdateWrongValuationPostings(TzNetClient TZ_CI)
        {
            // The input dataset must hold a Transaction table with a Guid transactionID column. An
            // empty table ends the method with NoError and no change.
            TzCommandError retVal = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Transaction", -1,
                "transactionID", "System.Guid");

            if (retVal != TzCommandError.NoError) return retVal;

            var transactionIDs = SQLTransaction.TableColumnToArray(TZ_CI.ds_in.Tables["Transaction"], TzTransactionFilter.transactionID);

            if(transactionIDs.Count > 0)
            { 
            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            // first get the account currency
            DataTable dtClient = null;
            dbManager.Table = TzTable.Kci_Client;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzIsDefaultFilter.IsDefaultCurrencyFID;
            dbManager.Criteria.Add(TzIsDefaultFilter.clientID, TzSQLOperator.equal, TZ_CI.ClientID);

            retVal = dbManager.dbSelect(out dtClient);

            if (retVal != TzCommandError.NoError) return retVal;

            // after that all accounts that are not in the client currency
            int clientCurrencyFID = (int)dtClient.Rows[0]["isDefaultCurrencyFID"];

            DataTable dtAccounts = null;
            dbManager.Table = TzTable.Kci_Account;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzAccountFilter.accountID;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                TzAccountFrnFilter.currencyRate;
            // Accounts in any currency other than the client's default are loaded together with
            // their current rate.
            dbManager.Criteria.Add(TzAccountFilter.currencyFID, TzSQLOperator.notEqual, clientCurrencyFID);

            retVal = dbManager.dbSelect(out dtAccounts);

            if (retVal != TzCommandError.NoError) return retVal;

            var accountIDs = SQLTransaction.TableColumnToArray(dtAccounts, TzAccountFilter.accountID);
            // Maps each account's primary key to its current currency rate; only postings on
            // accounts in this map are changed below.
            Hashtable hshRates = new Hashtable(dtAccounts.Rows.Count);

            foreach (DataRow row in dtAccounts.Rows)
            {
                TzDataRow tzRow = new TzDataRow(row);

                // set exchange rates in hashtable
                hshRates.Add(tzRow.PKey.Value, tzRow[TzAccountFrnFilter.currencyRate].DecimalValue);
            }

            // With no foreign-currency account nothing can be reset, so no transaction data is
            // loaded.
            if (accountIDs.Count > 0)
            {
                // reload the postings
                DataTable dtTransaction = null;
                // Transactions, invoices, payments, payment runs and postings of the given
                // transactions are all loaded, so the Replace import below writes them back
                // together.
                dbManager.Table = TzTable.Kci_Transaction;
                dbManager.SelFlt = dbManager.SelFlt.All;

                dbManager.Criteria.Add(TzTransactionFilter.transactionID, TzSQLOperator.inList, transactionIDs);
                retVal = dbManager.dbSelect(out dtTransaction);

                if (retVal != TzCommandError.NoError) return retVal;

                DataTable dtInvoice = null;
                dbManager.Table = TzTable.Kci_Invoice;
                dbManager.SelFlt = dbManager.SelFlt.All;

                dbManager.Criteria.Add(TzInvoiceFilter.transactionID, TzSQLOperator.inList, transactionIDs);
                retVal = dbManager.dbSelect(out dtInvoice);

                if (retVal != TzCommandError.NoError) return retVal;

                DataTable dtInvoicePayment = null;
                dbManager.Table = TzTable.Kci_Payment;
                dbManager.SelFlt = dbManager.SelFlt.All;

                dbManager.Criteria.Add(TzPaymentFilter.transactionID, TzSQLOperator.inList, transactionIDs);
                retVal = dbManager.dbSelect(out dtInvoicePayment);

                if (retVal != TzCommandError.NoError) return retVal;

                DataTable dtPaymentRun = null;
                dbManager.Table = TzTable.Kci_PaymentRun;
                dbManager.SelFlt = dbManager.SelFlt.All;

                dbManager.Criteria.Add(TzPaymentRunFilter.transactionID, TzSQLOperator.inList, transactionIDs);
                retVal = dbManager.dbSelect(out dtPaymentRun);

                if (retVal != TzCommandError.NoError) return retVal;

                DataTable dtPostings = null;
                dbManager.Table = TzTable.Kci_Posting;
                dbManager.SelFlt = dbManager.SelFlt.All;
                // FrnFlt is cleared so postings carry only their own columns, matching the table
                // that is imported back.
                dbManager.FrnFlt = dbManager.FrnFlt.Empty;

                dbManager.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.inList, transactionIDs);
                retVal = dbManager.dbSelect(out dtPostings);

                if (retVal != TzCommandError.NoError) return retVal;

                foreach (DataRow row in dtPostings.Rows)
                {
                    TzDataRow tzRow = new TzDataRow(row);

                    // A posting whose fcAmount is non-zero and equal to fcValuatedAmount, on an
                    // account in the map, gets fcAmount set to 0 and exchangeRate set to the
                    // account's current rate. For example, 200 and 200 qualify, but 200 and 150 do
                    // not.
                    if (tzRow[TzPostingFilter.fcAmount].DecimalValue != 0 && tzRow[TzPostingFilter.fcAmount].DecimalValue == tzRow[TzPostingFilter.fcValuatedAmount].DecimalValue)
                    {
                        if (hshRates.Contains(tzRow[TzPostingFilter.accountFID].IntValue))
                        {
                            // same account exchange rates, reset foreign amount
                            row["fcAmount"] = 0;
                            row["exchangeRate"] = (decimal)hshRates[tzRow[TzPostingFilter.accountFID].IntValue];
                        }
                    }
                }

                    // create a dataset for readimport
                    DataSet dsImport = new DataSet();
                    // The five tables go into one dataset imported with TzImportKind.Replace on
                    // Kci_Transaction. DataSet.Tables.Add throws if a table already belongs to
                    // another DataSet.
                    dsImport.Tables.Add(dtTransaction);
                    dsImport.Tables.Add(dtPostings);
                    dsImport.Tables.Add(dtInvoice);
                    dsImport.Tables.Add(dtInvoicePayment);
                    dsImport.Tables.Add(dtPaymentRun);

                    TzDataManager tzManager = new TzDataManager(TZ_CI, true);
                    retVal = tzManager.Import(TzImportKind.Replace, TzFilter.EmptyFilter | TzTable.Kci_Transaction, dsImport, false);

                if (retVal != TzCommandError.NoError) return retVal;

                dsImport.Dispose();
                dsImport = null;
            }
            }

            return TzCommandError.NoError;
        }

        internal static TzCommandError bllGetWrongVatPostings(TzNetClient TZ_CI)
        {
            // Returns GenericError on every call without reading any data.
            return TzCommandError.GenericError;
        }

        internal static TzCommandError bllUpdateWrongVatPostings(TzNetClient TZ_CI)
        {
            // Returns GenericError on every call without reading any data.
            return TzCommandError.GenericError;
        }

        internal static TzCommandError bllUpdateVatPostingsPercent(TzNetClient TZ_CI)
        {
            TzCommandError retVal = TzCommandError.NoError;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            // One UPDATE statement targets postings that have a VAT code (vatFID not -1) and
            // vatPercent 0, whose transaction's fiscal year belongs to a client with simplified
            // VAT or no VAT requirement. Their vatPercent becomes a rate of that VAT code, the
            // first one when ordered by UserClient.loginTime descending.
            dbManager.CommandText = @"UPDATE Posting SET vatPercent = (SELECT TOP 1 VATRate.rate
                                FROM VAT
                                LEFT JOIN VATRate ON VATRate.vatFID = VAT.vatID
                                LEFT JOIN UserClient ON UserClient.clientFID = VAT.clientFID
                                WHERE VAT.vatID = Posting.vatFID
                                ORDER BY UserClient.loginTime DESC)
                                WHERE postingID 
                                IN (SELECT postingID 
                                FROM Posting
                                LEFT JOIN [Transaction] ON [Transaction].transactionID = Posting.transactionFID
                                LEFT JOIN FiscalYear ON FiscalYear.fiscalYearID = [Transaction].fiscalYearFID
                                LEFT JOIN Client ON Client.clientID = FiscalYear.clientFID
                                WHERE Posting.vatFID != -1 AND Posting.vatPercent = 0 AND (Client.vatSimplefied = 1 OR Client.vatRequired = 0))";

            // The result of dbExec is returned as is; no output table is added.
            retVal = dbManager.dbExec();

            return retVal;
        }
    }
}
