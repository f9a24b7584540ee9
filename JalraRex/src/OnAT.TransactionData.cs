/*
 * Builds the result tables for reading accounting transactions and for listing the postings on one
 * account, and writes them into the client's output data set. GetTransactionData either loads a
 * stored transaction and its postings, or builds a default transaction row with an empty posting
 * table. GetTransaction calls it, adds partner data, checks access and adds any links between
 * transactions, which come from FindTransactionLinkTable. GetAccountPostings loads one account's
 * postings for the current fiscal year and works out an opening carry-forward balance and a
 * running balance for each row. Each method returns the first non-OK TzCommandError it meets and
 * stops there.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Drawing.Imaging;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using LanviRa;
    using IxtaVik;

    internal partial class OnAT : TransactionCommon
    {
        #region Private methods

        /// <summary>
        /// Returns the first fiscal-year start after the given date. If no later start exists, no
        /// reset follows (DateTime.MaxValue). Rows must be in ascending start order for this to find
        /// the next one.
        /// </summary>
        private static DateTime GetNextResetDate(DateTime date, TzDataTable dtFiscalYear)
        {
            foreach (TzDataRow fiscalYear in dtFiscalYear.Rows)
            {
                // The comparison is strict, so a date that equals a start date returns the start
                // after it, not that one.
                if (date < fiscalYear[TzFiscalYearFilter.DateFrom].DateValue)
                    return fiscalYear[TzFiscalYearFilter.DateFrom].DateValue;
            }

            return DateTime.MaxValue;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Loads the data for one transaction into TZ_CI.ds_out: a "Transaction" table and a
        /// "Posting" table. An empty transaction Guid means a new entry, which gets a default row
        /// after the closed-year check. Any other Guid loads the stored transaction for this client
        /// and its postings. The Transaction table is always added to ds_out, and
        /// DataSet.Tables.Add throws if a table of that name is already there, so ds_out must not
        /// yet hold one. Callers read the tables back from ds_out by name.
        /// </summary>
        internal static TzCommandError GetTransactionData(TzNetClient TZ_CI, TzDataRow transaction)
        {
            var TZ_CR = TzCommandError.OK;
            var ds_int = TZ_CI.ds_in;
            var ds_out = TZ_CI.ds_out;
            var transType = (TzTransactionType)transaction[TzTransactionFilter.TransactionTypeFID].IntValue;
            var transEditorType = (TzTransactionEditorType)transaction[TzTransactionFrnFilter.TransactionEditorTypeFID].IntValue;
            var DBM = new TzDBManager(TZ_CI, TzTable.FiscalYear);
            DataTable dt_trans = new DataTable("Transaction"), dt_posting = new DataTable("Posting");
            // New transaction: first check that the current fiscal year may be booked in, then
            // build a one-row template.
            if (transaction.Guid == Guid.Empty)
            {
                DBM.Table = TzTable.Client;
                DBM.SelFlt = DBM.SelFlt.Empty | TzClientFilter.AllowBookClosedFY;
                DBM.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                DataTable dtClients;
                TZ_CR = DBM.dbSelect(out dtClients);
                if (TZ_CR != TzCommandError.OK)
                {
                    return TZ_CR;
                }

                // This client flag is combined with the user's access below, and both are needed
                // to book in a closed year.
                var allowBookClosedFY = (bool)dtClients.Rows[0]["allowBookClosedFY"];
                // ...on read-only fiscal year or 
                // without access, entry is forbidden
                DBM.Table = TzTable.FiscalYear;
                DBM.SelFlt = DBM.SelFlt.Empty | TzFiscalYearFilter.ClosedFlag | TzFiscalYearFilter.DateUntil | TzFiscalYearFilter.DateFrom;
                DBM.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                DataTable dt_fy;
                TZ_CR = DBM.dbSelect(out dt_fy);
                if (TZ_CR != TzCommandError.OK)
                {
                    return TZ_CR;
                }

                // Booking in a closed year is refused unless the user has Modify access to
                // BookInClosedFY and the client allows it. Losing either one returns S_ClosedFY
                // before any table is built.
                if ((bool)dt_fy.Rows[0]["closedFlag"])
                {
                    // show this only if the access category (e.g. book in closed fiscal year) is not assigned to the user
                    if (!TZ_CI.SAR.Access(TzAccessArea.BookInClosedFY, TzAccessMethod.Modify) || !allowBookClosedFY)
                    {
                        return TzCommandError.S_ClosedFY;
                    }
                }

                dt_trans.Columns.Add("transactionID", typeof(Guid));
                dt_trans.Columns.Add("transactionTypeFID", typeof(int));
                dt_trans.Columns.Add("transactionEditorTypeFID", typeof(int));
                dt_trans.Columns.Add("docNumberFID", typeof(int));
                dt_trans.Columns.Add("docType", typeof(string));
                dt_trans.Columns.Add("docNumber", typeof(int));
                dt_trans.Columns.Add("docDate", typeof(DateTime));
                dt_trans.Columns.Add("reportFID", typeof(Guid));
                // The template row has no stored ID (Guid.Empty), docNumberFID -1, an empty doc
                // type and doc number 0. The report comes from the incoming transaction row.
                DataRow dr = dt_trans.NewRow();
                dr["transactionID"] = Guid.Empty;
                dr["transactionTypeFID"] = transType;
                dr["transactionEditorTypeFID"] = transEditorType;
                dr["docNumberFID"] = -1;
                dr["docType"] = "";
                dr["docNumber"] = 0;
                // The document date defaults to today, clamped into the fiscal year. If today is
                // before dateFrom, dateFrom is used. If it is after dateUntil, dateUntil is used.
                // Otherwise today stays.
                DateTime dt_doc = DateTime.Today;
                if (dt_doc < (DateTime)dt_fy.Rows[0]["dateFrom"])
                    dt_doc = (DateTime)dt_fy.Rows[0]["dateFrom"];
                else if (dt_doc > (DateTime)dt_fy.Rows[0]["dateUntil"])
                    dt_doc = (DateTime)dt_fy.Rows[0]["dateUntil"];
                dr["docDate"] = dt_doc;
                dr["reportFID"] = transaction[TzTransactionFrnFilter.ReportFID].GuidValue;
                dt_trans.Rows.Add(dr);
                // A new transaction has no postings, so only the Posting schema is sent, as an
                // empty clone of a Posting row's exported table.
                dt_posting = new TzDataRow(TzTable.Posting).ExportToDataTable().Clone();
            }
            else
            {
                DataTable dt_TransOut;
                DBM.Table = TzTable.Transaction;
                DBM.SelFlt = DBM.SelFlt.All;
                DBM.FrnFlt = DBM.FrnFlt.All;
                // Matches on Guid and client together, so a transaction owned by another client is
                // not found.
                DBM.Criteria.Add(TzTransactionFilter.Guid, TzSQLOperator.Equal, transaction.Guid);
                DBM.Criteria.Add(TzTransactionFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                // A deleted transaction (DeleteTransaction keeps it marked) is not found.
                DBM.Criteria.Add(TzTransactionFilter.IsDeleted, TzSQLOperator.Equal, false);
                TZ_CR = DBM.dbSelect(out dt_TransOut);
                if (TZ_CR != TzCommandError.OK)
                {
                    return TZ_CR;
                }

                // A missing stored row is an error for every type except Journal. A Journal with
                // no stored row is served from the caller's row.
                if (dt_TransOut.Rows.Count == 0 && transType != TzTransactionType.Journal)
                {
                    TZ_CR = TzCommandError.No_Data;
                    return TZ_CR;
                }

                if (dt_TransOut.Rows.Count == 0)
                {
                    // The caller's row is written into the empty result table and returned as the
                    // Transaction table. The Posting table then stays the empty, columnless table
                    // made at the start.
                    transaction.ExportToDataRow(dt_TransOut);
                    dt_trans = dt_TransOut;
                }
                else
                {
                    // The editor type is not part of the stored transaction columns, so it is
                    // added here from the caller's row. The table is renamed so callers can find
                    // it under "Transaction".
                    dt_TransOut.Columns.Add("transactionEditorTypeFID", typeof(int));
                    dt_TransOut.Rows[0]["transactionEditorTypeFID"] = transEditorType;
                    dt_TransOut.TableName = "Transaction";
                    dt_trans = dt_TransOut;
                    DBM.Table = TzTable.Posting;
                    DBM.SelFlt = DBM.SelFlt.All;
                    DBM.FrnFlt = DBM.FrnFlt.Empty |
                                 TzPostingFrnFilter.LinkAgainstInvoice |
                                 TzPostingFrnFilter.LinkPosting |
                                 TzPostingFrnFilter.StandardUnitFID |
                                 TzPostingFrnFilter.Quantity |
                                 TzPostingFrnFilter.Quantity2 |
                                 TzPostingFrnFilter.VatPosting |
                                 TzPostingFrnFilter.IsTaxStatementPosting |
                                 TzPostingFrnFilter.KeyPostingLink |
                                 TzPostingFrnFilter.VatAmount |
                                 TzPostingFrnFilter.VatFCAmount |
                                 TzPostingFrnFilter.CurrencyFID;
                    DBM.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, transaction.Guid);
                    // Postings come back in posting-number order.
                    DBM.Order.Add(TzPostingFilter.PostingNumber);
                    TZ_CR = DBM.dbSelect(out dt_posting);
                    if (TZ_CR != TzCommandError.OK)
                    {
                        return TZ_CR;
                    }

                    // A stored transaction with no postings is treated as an error, not as an
                    // empty result.
                    if (dt_posting.Rows.Count == 0)
                    {
                        return TzCommandError.No_Postings;
                    }
                }
            }

            ds_out.Tables.Add(dt_trans);
            // The Posting table is added only if ds_out does not already have one, so an existing
            // Posting table is kept and the one loaded here is dropped.
            if (!ds_out.Tables.Contains("Posting"))
            {
                ds_out.Tables.Add(dt_posting);
            }

            return TZ_CR;
        }

        /// <summary>
        /// Loads a transaction through GetTransactionData, then passes the Posting table from
        /// ds_out and the type to GetTransactionTables. Journal transactions stop there. Payment
        /// transactions hand the rest to OnPayment.Get and return its result without the access
        /// checks below. Other types need View access: Accounting for the Accounting editor,
        /// BookManually otherwise. Invoice and Credit then get their transaction links. The access
        /// checks run after the tables are written, so a No_Access result comes back with those
        /// tables still in ds_out.
        /// </summary>
        internal static TzCommandError GetTransaction(TzNetClient TZ_CI, TzDataRow transaction)
        {
            var result = TzCommandError.OK;
            result = GetTransactionData(TZ_CI, transaction);
            if (result != TzCommandError.OK) return result;
            var postings = TZ_CI.ds_out.Tables["Posting"];
            var transType = (TzTransactionType)transaction[TzTransactionFilter.TransactionTypeFID].IntValue;
            var transEditorType = (TzTransactionEditorType)transaction[TzTransactionFrnFilter.TransactionEditorTypeFID].IntValue;

            // Get partner table
            result = GetTransactionTables(TZ_CI, postings, transType);
            if (result != TzCommandError.OK) return result;

            // Get link transactions

            if (transType != TzTransactionType.Journal)
            {
                if (transType == TzTransactionType.Payment)
                {
                    // The payment path returns here, so payments never reach the view-access
                    // checks or the link lookup.
                    result = OnPayment.Get(TZ_CI.ds_in, TZ_CI.ds_out, TZ_CI);
                    return result;
                }
                if (transEditorType == TzTransactionEditorType.Accounting)
                {
                    if (!TZ_CI.Access(TzAccessArea.Accounting, TzAccessMethod.View))
                    {
                        return TzCommandError.No_Access;
                    }
                }
                else
                {
                    if (!TZ_CI.Access(TzAccessArea.BookManually, TzAccessMethod.View))
                    {
                        return TzCommandError.No_Access;
                    }
                }

                // Only invoices and credits look up links. The link table is added to ds_out only
                // when it has rows.
                if (transType == TzTransactionType.Invoice || transType == TzTransactionType.Credit)
                {
                    DataTable dt_TransactionLink = null;
                    result = FindTransactionLinkTable(TZ_CI, transaction.Guid, ref dt_TransactionLink);
                    if (result != TzCommandError.OK)
                    {
                        return result;
                    }

                    if (dt_TransactionLink.Rows.Count > 0)
                    {
                        TZ_CI.ds_out.Tables.Add(dt_TransactionLink);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the postings of the account given in the input "Search" table, which must hold one
        /// row with an int accountID. The account is first checked for existence and key-account
        /// access. The postings for the current fiscal year are then loaded newest first, with zero
        /// rows removed. Each row gets debit and credit columns and the balance after it. A
        /// carry-forward row holding the opening balance is added last. Both the copied search
        /// table and the posting table go to the output.
        /// </summary>
        internal static TzCommandError GetAccountPostings(TzNetClient TZ_CI)
        {
            var result = TzCommandError.OK;
            result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Search", 1,
                new object[] { "accountID", "System.Int32" });
            if (result != TzCommandError.OK) return result;
            var searchTable = TZ_CI.ds_in.Tables["Search"];
            // The search input is echoed back to the output as a copy.
            TZ_CI.AddOutTable(searchTable.Copy(), null);
            var accountID = Convert.ToInt32(searchTable.Rows[0]["accountID"]);
            var TopValue = 0;
            // topValue is optional. If the check fails, TopValue stays 0 and is passed to
            // PrepareDBM as it is.
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Search", 1,
                    new object[] { "topValue", "System.Int32" }) == TzCommandError.OK) TopValue = Convert.ToInt32(searchTable.Rows[0]["topValue"]);
            var DBM = new TzDBManager(TZ_CI);
            var balanceCF = string.Empty;
            DataTable dt_trsltn = null;
            // balanceCF receives the text of the carry-forward row. It starts empty, and the call
            // fills it from the translated string.
            result = TZ_CI.dbGetStringByID(balanceCFstringID, ref dt_trsltn, ref balanceCF);
            if (result != TzCommandError.OK) return result;
            var postings = "Postings";
            dt_trsltn = null;
            result = TZ_CI.dbGetStringByID(positngStringID, ref dt_trsltn, ref postings);
            if (result != TzCommandError.OK) return result;
            // Account data
            // 1. Account tab
            TzDataTable dtAccount;
            DBM.Table = TzTable.Account;
            DBM.SelFlt = DBM.SelFlt.Empty | TzAccountFilter.AccountID | TzAccountFilter.Code | TzAccountFilter.Name | TzAccountFilter.CurrencyFID | TzAccountFilter.AccTypeFID | TzAccountFilter.PartnerFID;
            DBM.FrnFlt = DBM.FrnFlt.Empty | TzAccountFrnFilter.JobRequired | TzAccountFrnFilter.AmountRequired | TzAccountFrnFilter.CostCenter1Required | TzAccountFrnFilter.CostCenter2Required | TzAccountFrnFilter.Currency1FID | TzAccountFrnFilter.Currency2FID | TzAccountFrnFilter.IsKeyAccount;
            DBM.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, accountID);
            DBM.SetParam(TzFieldParam.DateFilter, TZ_CI.FiscalYearID);
            result = DBM.dbSelect(out dtAccount);
            if (result != TzCommandError.OK)
            {
                return result;
            }

            if (dtAccount.Rows.Count == 0)
            {
                return TzCommandError.No_Data;
            }

            // Postings of a key account need View access to Keysystem, even when the account
            // exists.
            if (dtAccount.Rows[0][TzAccountFrnFilter.IsKeyAccount].BooleanValue && !TZ_CI.Access(TzAccessArea.Keysystem, TzAccessMethod.View))
            {
                return TzCommandError.No_Access;
            }

            // KC
            DataTable dt_Clients;
            DBM.Table = TzTable.IsDefault;
            DBM.SelFlt = DBM.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
            DBM.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            result = DBM.dbSelect(out dt_Clients);
            if (result != TzCommandError.OK)
            {
                return result;
            }

            // KC is the client's default currency. An account whose currency matches it is flagged
            // isKCAccount, and its foreign-currency balance also takes the result carry-forward
            // amounts.
            var KC = (int)dt_Clients.Rows[0]["isDefaultCurrencyFID"];
            // Filter
            var dt_fromDB = DateTime.Now;
            var dt_toDB = DateTime.Now;
            // The from date becomes the document date of the carry-forward row.
            result = SQLTransaction.GetDates(TZ_CI, ref dt_fromDB, ref dt_toDB);
            if (result != TzCommandError.OK)
            {
                return result;
            }

            DataTable dt_Posting;
            PrepareDBM(ref DBM, TopValue);
            TzFilter trnsFlt = TzFilter.EmptyFilter | DBM.SelFlt | DBM.FrnFlt;
            // The account may appear on either side of a posting: (AccountFID = account OR
            // OffAccountFID = account), combined by AND with the conditions below.
            DBM.Criteria.BeginGroup();
            DBM.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.Equal, accountID);
            DBM.Criteria.GroupOperator(TzSQLGroupOperator.OR);
            DBM.Criteria.Add(TzPostingFilter.OffAccountFID, TzSQLOperator.Equal, accountID);
            DBM.Criteria.EndGroup();
            DBM.Criteria.GroupOperator(TzSQLGroupOperator.AND);
            // Only postings in the current FY
            DBM.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            // Newest first: by document date and then posting number, both descending. The
            // running-balance loop below depends on this order to walk back from the current
            // balance.
            DBM.Order.Add(TzPostingFrnFilter.DocDate, SortOrder.Descending);
            DBM.Order.Add(TzPostingFrnFilter.PostingNumber, SortOrder.Descending);
            // Only rows with CheckRow set are kept, and key postings are left out.
            DBM.Criteria.Add(TzPostingFrnFilter.CheckRow, TzSQLOperator.Equal, true);
            DBM.Criteria.Add(TzPostingFrnFilter.IsKeyPosting, TzSQLOperator.Equal, false);
            result = DBM.dbSelect(out dt_Posting);
            if (result != TzCommandError.OK)
            {
                return result;
            }

            // Adding calculation columns
            dt_Posting.Columns.Add("balance", typeof(decimal));
            // These are computed columns. They are filled per row in the loop and on the
            // carry-forward row, not loaded from the database.
            dt_Posting.Columns.Add("balanceFC", typeof(decimal));
            dt_Posting.Columns.Add("accountCode", typeof(string));
            dt_Posting.Columns.Add("accountName", typeof(string));
            dt_Posting.Columns.Add("isKCAccount", typeof(bool));
            dt_Posting.Columns.Add("isCFPosting", typeof(bool));
            dt_Posting.Columns.Add("debitAmount", typeof(decimal));
            dt_Posting.Columns.Add("creditAmount", typeof(decimal));
            dt_Posting.Columns.Add("debitFcAmount", typeof(decimal));
            dt_Posting.Columns.Add("creditFcAmount", typeof(decimal));

            var rowCount = dt_Posting.Rows.Count;
            var dr = dtAccount.Rows[0];
            var type = (TzAccountTypeEnum)dr["accTypeFID"].IntValue;
            var acctCode = dr["code"].StringValue;
            var acctName = dr["name"].StringValue;
            var currencyCode = dr["currencyCode"].StringValue;
            var acctID = dr["accountID"].IntValue;
            var currencyFID = dr["currencyFID"].IntValue;
            var dcBalance = 0.0m;
            var dcBalanceFC = 0.0m;
            // Only Earning and AssetLiability accounts get a nonzero opening balance. Every other
            // type starts the carry-forward row at 0.
            if (type == TzAccountTypeEnum.Earning || type == TzAccountTypeEnum.AssetLiability)
            {
                // When the current and previous fiscal-year IDs differ, the opening balance is the
                // account's starting balance plus last year's movement. When they are equal, the
                // starting balance alone is used.
                if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
                {
                    DataTable dt_balance;
                    DBM.Table = TzTable.FiscalYearBalance;
                    DBM.SelFlt = DBM.SelFlt.Empty | TzBalanceFilter.Balance | TzBalanceFilter.BalanceFc | TzBalanceFilter.CreditAmount | TzBalanceFilter.DebitAmount;
                    DBM.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.Equal, acctID);
                    DBM.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.PreviousFiscalYearID);
                    result = DBM.dbSelect(out dt_balance);
                    if (result != TzCommandError.OK)
                    {
                        return result;
                    }

                    // Without a balance row for the previous year, the previous-year totals count
                    // as zero.
                    var rwBalance = dt_balance.Rows.Count > 0 ? new TzDataRow(dt_balance.Rows[0]) : null;
                    // Earning accounts add last year's debit minus credit. For example, a start of
                    // 100, debit 50 and credit 20 give 130.
                    if (type == TzAccountTypeEnum.Earning)
                    {
                        // Ertragskonto prev FY
                        dcBalance = dr["startingBalance"].DecimalValue + (rwBalance == null ? 0m : rwBalance["amountDebit"].DecimalValue - rwBalance["amountCredit"].DecimalValue);
                        dcBalanceFC = dr["startingBalanceFC"].DecimalValue + (rwBalance == null ? 0m : rwBalance["amountDebitFC"].DecimalValue - rwBalance["amountCreditFC"].DecimalValue);
                    }
                    else
                    {
                        // AssetLiability accounts add last year's credit minus debit instead, and
                        // then the current year's result carry-forward, credit minus debit.
                        dcBalance = dr["startingBalance"].DecimalValue + (rwBalance == null ? 0m : rwBalance["amountCredit"].DecimalValue - rwBalance["amountDebit"].DecimalValue);
                        dcBalanceFC = dr["startingBalanceFC"].DecimalValue + (rwBalance == null ? 0m : rwBalance["amountCreditFC"].DecimalValue - rwBalance["amountDebitFC"].DecimalValue);
                        DBM.Table = TzTable.FiscalYearBalance;
                        DBM.SelFlt = DBM.SelFlt.Empty | TzBalanceFilter.ResultCFCreditAmount | TzBalanceFilter.ResultCFDebitAmount;
                        DBM.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.Equal, acctID);
                        DBM.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                        result = DBM.dbSelect(out dt_balance);
                        if (result != TzCommandError.OK)
                        {
                            return result;
                        }

                        // This reads the first row of the current-year balance query, so that
                        // query needs at least one row for the account.
                        rwBalance = new TzDataRow(dt_balance.Rows[0]);
                        dcBalance = dcBalance + rwBalance["resultCFCreditAmount"].DecimalValue - rwBalance["resultCFDebitAmount"].DecimalValue;
                        // The result columns have no FC pair, so the home-currency amounts are added
                        // to the foreign-currency balance only for accounts kept in home currency.
                        if (KC == currencyFID)
                            dcBalanceFC = dcBalanceFC + rwBalance["resultCFCreditAmount"].DecimalValue - rwBalance["resultCFDebitAmount"].DecimalValue;
                    }
                }
                else
                {
                    // This is the branch where the current and previous fiscal-year IDs are equal,
                    // so only the account's starting balances are used.
                    dcBalance = dr["startingBalance"].DecimalValue;
                    dcBalanceFC = dr["startingBalanceFC"].DecimalValue;
                }
            }

            // Starting balance
            DataRow newRow = dt_Posting.NewRow();
            // The carry-forward row has no transaction (Guid.Empty), is dated at the filter start
            // and is flagged isCFPosting. modifyDate is set to DateTime.MinValue.
            newRow["transactionFID"] = Guid.Empty;
            newRow["balance"] = dcBalance;
            newRow["balanceFC"] = dcBalanceFC;
            newRow["currencyFID"] = currencyFID;
            newRow["text"] = balanceCF;
            newRow["docDate"] = dt_fromDB;
            newRow["accountFID"] = acctID;
            newRow["accountCode"] = acctCode;
            newRow["accountName"] = acctName;
            newRow["currencyCode"] = currencyCode;
            newRow["isInvisible"] = false;
            newRow["isKCAccount"] = KC == currencyFID;
            newRow["isCFPosting"] = true;
            var uniFactor = 1.0m;
            // The exchange rate of the carry-forward row comes from the opening balance, its
            // foreign-currency amount and the account's currency unit. uniFactor is passed by
            // reference, starting at 1.
            newRow["exchangeRate"] = TzFormat.CalcRate(dcBalance, dcBalanceFC, dr["currencyUnit"].DecimalValue, ref uniFactor);
            newRow["modifyDate"] = DateTime.MinValue;

            // Calculating running balance
            dcBalance = dr["balance"].DecimalValue;
            // The running balance starts at the account's current balance and is walked back
            // through the newest-first rows. Each row shows the balance after it, and then that
            // row's effect is subtracted to get the balance before it.
            dcBalanceFC = dr["balanceFC"].DecimalValue;
            // Rows.Count is read on every pass because rows can be removed inside the loop.
            for (var i = 0; i < dt_Posting.Rows.Count; i++)
            {
                var hr = dt_Posting.Rows[i];
                // VAT -> Account Balance -> Vat-Account posting
                var acctVatFID = (int)hr["vatAccountFID"];
                var vatAmount = (decimal)hr["amount"];
                var vatFCAmount = (decimal)hr["fcAmount"];
                // When the posting's VAT account is this account, the row counts with its VAT
                // amounts. Otherwise it counts with its full amount and foreign-currency amount.
                if (acctVatFID == accountID)
                {
                    vatAmount = (decimal)hr["vatAmount"];
                    vatFCAmount = (decimal)hr["vatFcAmount"];
                }

                // A row whose counted amounts are both zero is removed. The i-- keeps the index on
                // the row that moved into this slot. For example, removing row 2 sets i to 1, and
                // the loop's increment brings it back to 2, which now holds the former row 3.
                if (vatAmount == 0.0m && vatFCAmount == 0.0m)
                {
                    // Remove 0 bookings
                    dt_Posting.Rows.RemoveAt(i--);
                }
                else
                {
                    // The counted amount goes to the debit or credit column by isDebit, and the
                    // other side is set to 0.
                    if ((bool)hr["isDebit"])
                    {
                        hr["creditAmount"] = 0;
                        hr["creditFcAmount"] = 0;
                        hr["debitAmount"] = vatAmount;
                        hr["debitFcAmount"] = vatFCAmount;
                    }
                    else
                    {
                        hr["creditAmount"] = vatAmount;
                        hr["creditFcAmount"] = vatFCAmount;
                        hr["debitAmount"] = 0;
                        hr["debitFcAmount"] = 0;
                    }

                    // Account and currency fields are copied onto every row, so each row carries
                    // the account's code, name and currency.
                    hr["isKCAccount"] = KC == currencyFID;
                    hr["isCFPosting"] = false;
                    hr["accountCode"] = acctCode;
                    hr["accountName"] = acctName;
                    hr["currencyCode"] = currencyCode;
                    hr["currencyFID"] = currencyFID;
                    // The balance is stored before this row's effect is taken out, so it is the
                    // balance right after this posting.
                    hr["balance"] = dcBalance;
                    hr["balanceFC"] = dcBalanceFC;
                    // Balance-carry-forward postings show the balance but do not change it.
                    if ((int)hr["postingTypeFID"] != (int)TzPostingTypeEnum.BalanceCarryForward)
                    {
                        // For AssetLiability and Liability accounts, a posting's effect is credit
                        // minus debit. For others it is debit minus credit. For example, a balance
                        // of 100 and a debit of 30 on a non-liability account gives 70 for the
                        // next, older row.
                        if (type == TzAccountTypeEnum.AssetLiability || type == TzAccountTypeEnum.Liability)
                        {
                            dcBalance = dcBalance - ((decimal)hr["creditAmount"] - (decimal)hr["debitAmount"]);
                            dcBalanceFC = dcBalanceFC - ((decimal)hr["creditFcAmount"] - (decimal)hr["debitFcAmount"]);
                        }
                        else
                        {
                            dcBalance = dcBalance - ((decimal)hr["debitAmount"] - (decimal)hr["creditAmount"]);
                            dcBalanceFC = dcBalanceFC - ((decimal)hr["debitFcAmount"] - (decimal)hr["creditFcAmount"]);
                        }
                    }
                }
            }

            // The carry-forward row is added only after the loop, so the loop never processes it.
            // Its place at the end of the table matches the oldest end of the newest-first order.
            dt_Posting.Rows.Add(newRow);
            TZ_CI.AddOutTable(dt_Posting, null);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Finds the TransactionLink rows where this client is the to-client or the from-client,
        /// and the given transaction is the to-transaction or the from-transaction. The result
        /// comes back through dt_TransactionLink, and the select's error code is returned
        /// unchanged.
        /// </summary>
        internal static TzCommandError FindTransactionLinkTable(INetClient TZ_CI, Guid transactionID,
            ref DataTable dt_TransactionLink)
        {
            var result = TzCommandError.OK;
            var DBM = new TzDBManager(TZ_CI);
            DBM.Table = TzTable.TransactionLink;
            DBM.SelFlt = DBM.SelFlt.All;
            DBM.Criteria.BeginGroup();
            DBM.Criteria.Add(TzTransactionLinkFrnFilter.ToClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DBM.Criteria.GroupOperator(TzSQLGroupOperator.OR);
            DBM.Criteria.Add(TzTransactionLinkFrnFilter.FromClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DBM.Criteria.EndGroup();
            // AND joins the client group to the transaction group, so a link must match both
            // groups.
            DBM.Criteria.GroupOperator(TzSQLGroupOperator.AND);
            DBM.Criteria.BeginGroup();
            DBM.Criteria.Add(TzTransactionLinkFilter.ToTransactionFID, TzSQLOperator.Equal, transactionID);
            DBM.Criteria.GroupOperator(TzSQLGroupOperator.OR);
            DBM.Criteria.Add(TzTransactionLinkFilter.FromTransactionFID, TzSQLOperator.Equal, transactionID);
            DBM.Criteria.EndGroup();
            // The reference is cleared before the select, so nothing the caller passed in is
            // returned.
            dt_TransactionLink = null;
            result = DBM.dbSelect(out dt_TransactionLink);
            return result;
        }
        #endregion
    }
}
