/*
 * Resolves which number range applies to a transaction, loads the per-user fiscal-year
 * number-range defaults, computes account balances and builds helper lookups for postings, VAT
 * codes and bank accounts. AnalizeDefNumRange reads the single transaction row already in
 * TZ_CI.ds_out and maps its type, plus invoice or payment subtype, to one UserFiscalYear column.
 * It then resolves the chosen range, falling back to the fiscal year's posting range, and rewrites
 * the outgoing NumRange table with an IsPosted flag. The balance methods read parameters from
 * TZ_CI.ds_in, call TzReportCalculator and append results through AddOutTable. Each method reuses
 * one TzDBManager for several queries by switching its Table, SelFlt, FrnFlt and criteria between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    internal partial class OnAT : TransactionCommon
    {
        // FI - Financial

        internal static TzCommandError AnalizeDefNumRange(TzNetClient TZ_CI)
        {
            // ret_val only carries query errors out early; when every query succeeds the method
            // ends with None, even if no range was resolved.
            TzCommandError ret_val = TzCommandError.None;
            TzDataTable dt = new TzDataTable(TzTable.TransactionNumRange, TZ_CI.ds_out);
            // Work is done only when ds_out holds exactly one TransactionNumRange row; with zero
            // or several rows ds_out is left as it is.
            if (dt != null && dt.Rows.Count == 1)
            {
                TzDataRow dr = dt.Rows[0];
                TzTransactionType transType = (TzTransactionType)dr[TzTransactionFilter.TransactionType].IntValue;
                int fyID = dr[TzTransactionFilter.FiscalYearID].IntValue;
                // A fiscal year of -1 in the request means the client's current fiscal year.
                if (fyID == -1)
                    fyID = TZ_CI.FiscalYearID;
                // nrN starts as the row's NumRangeID value. For a new row or a non-positive value
                // it is replaced below, and it is the number that the range search brackets.
                int nrN = dr[TzTransactionFilter.NumRangeID].IntValue;
                // numRangeFilter stays null for any transaction type not handled here, or when the
                // invoice or payment row is missing or has an unmatched role. In that case nothing
                // more is done.
                Enum numRangeFilter = null;
                switch (transType)
                {
                    case TzTransactionType.GeneralJournal:
                        numRangeFilter = TzUserFiscalYearFilter.NumRangeJournalID;
                        break;
                    case TzTransactionType.Salary:
                        numRangeFilter = TzUserFiscalYearFilter.NumRangeSalaryID;
                        break;
                    case TzTransactionType.Invoice:
                        // An invoice needs its own row in ds_out: a Customer invoice uses the
                        // outgoing range column and a Vendor invoice uses the incoming one.
                        TzDataTable dtInv = new TzDataTable(TzTable.Invoice, TZ_CI.ds_out);
                        if (dtInv != null && dtInv.Rows.Count == 1)
                        {
                            switch ((TzPersonRole)dtInv.Rows[0][TzInvoiceFilter.InvoiceType].IntValue)
                            {
                                case TzPersonRole.Customer:
                                    numRangeFilter = TzUserFiscalYearFilter.NumRangeOutRecID;
                                    break;
                                case TzPersonRole.Vendor:
                                    numRangeFilter = TzUserFiscalYearFilter.NumRangeInRecID;
                                    break;
                            }
                        }
                        break;
                    case TzTransactionType.Payment:
                        TzDataTable dtPay = new TzDataTable(TzTable.Payment, TZ_CI.ds_out);
                        if (dtPay != null && dtPay.Rows.Count == 1)
                        {
                            TzDataRow drPay = dtPay.Rows[0];
                            TzPaymentTransactionType payType = (TzPaymentTransactionType)drPay[TzPaymentFilter.TransactionType].IntValue;
                            TzPersonRole role = (TzPersonRole)drPay[TzPaymentFilter.PaymentTransType].IntValue;
                            // Payment type and role together pick the column. For example,
                            // BankCashOut with a Customer role gives NumRangeBankOutgoPostID,
                            // while Exchange ignores the role.
                            switch (payType)
                            {
                                case TzPaymentTransactionType.BankCashOut:
                                    switch (role)
                                    {
                                        case TzPersonRole.Customer:
                                            numRangeFilter = TzUserFiscalYearFilter.NumRangeBankOutgoPostID;
                                            break;
                                        case TzPersonRole.Vendor:
                                            numRangeFilter = TzUserFiscalYearFilter.NumRangeBankIncomePostID;
                                            break;
                                    }
                                    break;
                                case TzPaymentTransactionType.BankCashIn:
                                    switch (role)
                                    {
                                        case TzPersonRole.Customer:
                                            numRangeFilter = TzUserFiscalYearFilter.NumRangeCashIncomePostID;
                                            break;
                                        case TzPersonRole.Vendor:
                                            numRangeFilter = TzUserFiscalYearFilter.NumRangeCashOutgoPostID;
                                            break;
                                    }
                                    break;
                                case TzPaymentTransactionType.Exchange:
                                    numRangeFilter = TzUserFiscalYearFilter.NumRangeExchangePostID;
                                    break;
                            }
                        }
                        break;
                }
                if (numRangeFilter != null)
                {
                    // Reads only the selected range column of this user's UserFiscalYear row for
                    // the fiscal year.
                    TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.UserFiscalYear);
                    dbm.SelFlt = dbm.SelFlt.Empty | numRangeFilter;
                    dbm.Criteria.Add(TzUserFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, fyID);
                    dbm.Criteria.Add(TzUserFiscalYearFilter.UserID, TzSQLOperator.Equal, TZ_CI.UserID);
                    TzDataTable dtNrN = null;
                    ret_val = dbm.dbSelect(out dtNrN);
                    if (ret_val != TzCommandError.None)
                        return ret_val;
                    // -1 marks an unset range, and it stays -1 when the user has no UserFiscalYear
                    // row.
                    int nrPostedValue = -1;
                    if (dtNrN.Rows.Count > 0)
                        nrPostedValue = dtNrN.Rows[0][numRangeFilter].IntValue;
                    // With no user-specific range, the client's fiscal-year PostNumRangeID is used
                    // instead.
                    if (nrPostedValue == -1)
                    {
                        dbm.Table = TzTable.FiscalYear;
                        dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.PostNumRangeID;
                        dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, fyID);
                        dbm.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                        TzDataTable dtFY = null;
                        ret_val = dbm.dbSelect(out dtFY);
                        if (ret_val != TzCommandError.None)
                            return ret_val;
                        if (dtFY.Rows.Count > 0)
                            nrPostedValue = dtFY.Rows[0][TzFiscalYearFilter.PostNumRangeID].IntValue;
                    }
                    // If both lookups leave -1, ds_out keeps its original NumRange table.
                    if (nrPostedValue != -1)
                    {
                        // Check if posted number range is still valid, otherwise select the number range containing the current number
                        bool doQuery = true;
                        TzDataTable dtUnPost = null;
                        // For a new row (empty Guid) or a missing number, nrN is taken from the
                        // posted range's RefNumberON. If RefNumberON is below the joined
                        // RefNumberAN, for example 5 against 10, that posted range is kept and the
                        // search is skipped. Otherwise the search below finds the range holding
                        // nrN.
                        if (dr.Guid == Guid.Empty || nrN <= 0)
                        {
                            dbm.Table = TzTable.NumRange;
                            dbm.SelFlt = dbm.SelFlt.All;
                            dbm.FrnFlt = dbm.FrnFlt.Empty | TzNumRangeFrnFilter.RefNumberAN;
                            dbm.Criteria.Add(TzNumRangeFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.Equal, fyID);
                            dbm.Criteria.Add(TzNumRangeFilter.NumRangeID, TzSQLOperator.Equal, nrPostedValue);
                            dtUnPost = null;
                            ret_val = dbm.dbSelect(out dtUnPost);
                            if (ret_val != TzCommandError.None)
                                return ret_val;
                            if (dtUnPost.Rows.Count > 0)
                            {
                                TzDataRow drUnPost = dtUnPost.Rows[0];
                                nrN = drUnPost[TzNumRangeFilter.RefNumberON].IntValue;
                                if (drUnPost[TzNumRangeFilter.RefNumberON].IntValue < drUnPost[TzNumRangeFrnFilter.RefNumberAN].IntValue)
                                    doQuery = false;
                            }
                        }
                        // Finds the ranges whose start NrFiscalPeriodID is at most nrN and whose
                        // RefNumberAN is at least nrN, ordered by start so the first row is the
                        // lowest. For example, nrN 7 matches a range running from 1 to 10.
                        if (doQuery)
                        {
                            dbm.Table = TzTable.NumRange;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzNumRangeFilter.NumRangeID;
                            dbm.FrnFlt = dbm.FrnFlt.Empty;
                            dbm.Criteria.Add(TzNumRangeFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.Equal, fyID);
                            dbm.Criteria.Add(TzNumRangeFilter.NrFiscalPeriodID, TzSQLOperator.LessThanEqual, nrN);
                            dbm.Criteria.Add(TzNumRangeFrnFilter.RefNumberAN, TzSQLOperator.GreaterThanEqual, nrN);
                            dbm.Order.Add(TzNumRangeFilter.NrFiscalPeriodID);
                            dtUnPost = null;
                            ret_val = dbm.dbSelect(out dtUnPost);
                            if (ret_val != TzCommandError.None)
                                return ret_val;
                        }
                        // With no matching range, ds_out is left unchanged.
                        if (dtUnPost.Rows.Count > 0)
                        {
                            // The first row's ID becomes the posted range. All ranges of the
                            // fiscal year are then reloaded, and IsPosted is set true on that ID
                            // and false on every other row.
                            nrPostedValue = dtUnPost.Rows[0].ID;
                            dbm.Table = TzTable.NumRange;
                            dbm.SelFlt = dbm.SelFlt.All;
                            dbm.FrnFlt = dbm.FrnFlt.Empty | TzNumRangeFrnFilter.IsPosted;
                            dbm.Criteria.Add(TzNumRangeFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.Equal, fyID);
                            ret_val = dbm.dbSelect(out dtUnPost);
                            if (ret_val != TzCommandError.None)
                                return ret_val;
                            foreach (TzDataRow drNrRow in dtUnPost.Rows)
                            {
                                drNrRow[TzNumRangeFrnFilter.IsPosted].Value = (drNrRow.ID == nrPostedValue);
                            }
                            // The recomputed table takes the place of the "NumRange" table in
                            // ds_out, so the client sees the flag on every range of the year.
                            TZ_CI.ds_out.Tables.Remove("NumRange");
                            TZ_CI.ds_out.Tables.Add(dtUnPost.Export());
                        }
                    }
                }
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// Loads the current user's UserFiscalYear row with the joined range names and fills any
        /// unset range entry from the posted number range. The result is written into ds.
        /// </summary>
        public static TzCommandError GetFiscalYearDefaults(TzNetClient TZ_CI, DataSet ds)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.UserFiscalYear);
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzUserFiscalYearFrnFilter.NumRangeDef | TzUserFiscalYearFrnFilter.NumRangeDefPer | TzUserFiscalYearFrnFilter.NumRangeInRec | TzUserFiscalYearFrnFilter.NumRangeInRecPer
                | TzUserFiscalYearFrnFilter.NumRangeOutRec | TzUserFiscalYearFrnFilter.NumRangeOutRecPer | TzUserFiscalYearFrnFilter.NumRangeJournal | TzUserFiscalYearFrnFilter.NumRangeJournalPer
                | TzUserFiscalYearFrnFilter.NumRangeSalary;
            dbm.Criteria.Add(TzUserFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            dbm.Criteria.Add(TzUserFiscalYearFilter.UserID, TzSQLOperator.Equal, TZ_CI.UserID);
            TzDataTable dt; TzCommandError ret_val = dbm.dbSelect(out dt);
            if (ret_val != TzCommandError.None)
                return ret_val;
            // With no stored row, a new row is added so that defaults have somewhere to be
            // written.
            if (dt.Rows.Count == 0)
                dt.Rows.Add(dt.NewRow());
            TzDataRow dr = dt.Rows[0];
            List<KeyValuePair<Enum, Enum>> loadList = new List<KeyValuePair<Enum, Enum>>();
            // listFYEnums pairs a range column with a companion column. Only pairs whose key
            // column is -1 are filled.
            foreach (KeyValuePair<Enum, Enum> kvp in listFYEnums)
            {
                if (dr[kvp.Key].IntValue == -1)
                    loadList.Add(kvp);
            }
            if (loadList.Count > 0)
            {
                dbm.Table = TzTable.NumRange;
                // Reads the posted ranges of the current fiscal year and uses the first row. If
                // none is posted, the unset entries keep their values.
                dbm.SelFlt = dbm.SelFlt.Empty | TzNumRangeFilter.NumRangeID | TzNumRangeFilter.RefNumberON;
                dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                dbm.Criteria.Add(TzNumRangeFrnFilter.IsPosted, TzSQLOperator.Equal, true);
                TzDataTable dtNumRange;
                ret_val = dbm.dbSelect(out dtNumRange);
                if (ret_val != TzCommandError.None)
                    return ret_val;
                if (dtNumRange.Rows.Count > 0)
                {
                    int nrDefault = dtNumRange.Rows[0].ID;
                    int nrType = dtNumRange.Rows[0][TzNumRangeFilter.RefNumberON].IntValue;
                    foreach (KeyValuePair<Enum, Enum> kvp in loadList)
                    {
                        // Each unset entry receives the same posted range ID in its key column and
                        // that range's RefNumberON in its paired column.
                        dr[kvp.Key].Value = nrDefault;
                        dr[kvp.Value].Value = nrType;
                    }
                }
            }
            // Any table of the same name in ds is replaced; ret_val is None at this point.
            if (ds.Tables.Contains(dt.TableName))
                ds.Tables.Remove(dt.TableName);
            dt.ExportToDataSet(ds);
            return ret_val;
        }

        /// <summary>
        /// Needs one "Settings" row with a DateTime "date". The balance period starts at that date
        /// and ends at the dtMax that GetDates supplies. Balances are computed for the client's
        /// accounts whose FiscalPeriodTypeID is in the listed set, and the posted-flagged NumRange
        /// table is returned alongside them.
        /// </summary>
        public static TzCommandError GetAccountBalanceCF(TzNetClient TZ_CI)
        {
            // check input parameters
            TzCommandError ret_val = CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
                                                                            "date", typeof(DateTime).ToString());
            // A failed input check returns its error before any query runs.
            if (ret_val != TzCommandError.None)
                return ret_val;
            DateTime dtMin = DateTime.Now;
            DateTime dtMax = DateTime.Now;
            ret_val = GetDates(TZ_CI, ref dtMin, ref dtMax);
            if (ret_val != TzCommandError.None)
                return ret_val;
            // GetDates is still called for dtMax and its error; its dtMin is overwritten by the
            // requested date.
            dtMin = (DateTime)TZ_CI.ds_in.Tables["Settings"].Rows[0]["date"];
            DataTable dtAccount = null;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.Account;
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.AccountTypeID;
            ret_val = dbm.AddCriteria(TzAccountFilter.FiscalPeriodTypeID, TzSQLOperator.InLst, new int[] { 1, 2 })
                            .AddCriteria(TzAccountFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID)
                            .dbSelect(out dtAccount);
            if (ret_val != TzCommandError.None)
                return ret_val;
            ret_val = TzReportCalculator.GetAccountsBalance(TZ_CI, TableColumnToArray(dtAccount, "accountID"), dtMin, dtMax, ref dtAccount);
            if (ret_val != TzCommandError.None)
                return ret_val;
            // An empty balance result is reported as AccountNotFound rather than as an empty
            // table.
            if (dtAccount.Rows.Count == 0)
                return TzCommandError.AccountNotFound;
            // For Credit and AccPayable account types, the four balance columns of the first
            // result row are negated. For example, a stored balance of -200 is returned as 200.
            if ((int)dtAccount.Rows[0]["accTypeFID"] == (int)TzAccountType.Credit
                || (int)dtAccount.Rows[0]["accTypeFID"] == (int)TzAccountType.AccPayable)
            {
                dtAccount.Rows[0]["balance"] = -(decimal)dtAccount.Rows[0]["balance"];
                dtAccount.Rows[0]["balanceFC"] = -(decimal)dtAccount.Rows[0]["balanceFC"];
                dtAccount.Rows[0]["balanceCF"] = -(decimal)dtAccount.Rows[0]["balanceCF"];
                dtAccount.Rows[0]["balanceCFFC"] = -(decimal)dtAccount.Rows[0]["balanceCFFC"];
            }
            // All number ranges of the current fiscal year are loaded with IsPosted, and no client
            // criterion is added here.
            DataTable dtNumRange = null; dbm.Table = TzTable.NumRange; dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzNumRangeFrnFilter.IsPosted;
            dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            ret_val = dbm.dbSelect(out dtNumRange);
            if (ret_val != TzCommandError.None)
                return ret_val;
            TZ_CI.AddOutTable(dtAccount, null, true);
            TZ_CI.AddOutTable(dtNumRange, null, true);
            return TzCommandError.None;
        }

        /// <summary>
        /// Needs one "Account" row with an int "accountID" and a DateTime "date". The period runs
        /// from GetDates' dtMin to that date, and the balances are computed for every accountID in
        /// the input table.
        /// </summary>
        public static TzCommandError GetAccountCustomBalance(TzNetClient TZ_CI)
        {
            // check input parameters
            TzCommandError ret_val = CheckOnInputValues(TZ_CI.ds_in, "Account", 1,
                "accountID", typeof(int).ToString(), "date", typeof(DateTime).ToString());
            if (ret_val != TzCommandError.None)
                return ret_val;
            // Get parameters
            DateTime dtMin = DateTime.Now;
            DateTime dtMax = DateTime.Now;
            ret_val = GetDates(TZ_CI, ref dtMin, ref dtMax);
            if (ret_val != TzCommandError.None)
                return ret_val;
            DataTable dt = null;
            // The requested date replaces dtMax, so the balance is taken up to that date and not
            // up to the GetDates end.
            dtMax = (DateTime)TZ_CI.ds_in.Tables["Account"].Rows[0]["date"];
            int accountID = (int)TZ_CI.ds_in.Tables["Account"].Rows[0]["accountID"];
            // Get account balance
            ret_val = TzReportCalculator.GetAccountsBalance(TZ_CI, TableColumnToArray(TZ_CI.ds_in.Tables["Account"], "accountID"), dtMin, dtMax, ref dt);
            if (ret_val != TzCommandError.None)
                return ret_val;
            if (dt.Rows.Count == 0)
                return TzCommandError.AccountNotFound;
            // Only balance and balanceFC are negated for credit-type and payable accounts, because
            // this result has no carried-forward columns.
            if ((int)dt.Rows[0]["accTypeFID"] == (int)TzAccountType.Credit || (int)dt.Rows[0]["accTypeFID"] == (int)TzAccountType.AccPayable)
            {
                dt.Rows[0]["balance"] = -(decimal)dt.Rows[0]["balance"];
                dt.Rows[0]["balanceFC"] = -(decimal)dt.Rows[0]["balanceFC"];
            }
            TZ_CI.AddOutTable(dt, null, true);
            return TzCommandError.None;
        }

        /// <summary>
        /// Configures dbm to read up to topValue posting rows, with amounts, quantities, rate, text
        /// and date, plus joined account, cost, VAT, person, bank, currency, posting-type, employee
        /// and project names. The caller adds criteria and runs the select.
        /// </summary>
        private static void PrepareDBM(ref TzDBManager dbm, int topValue)
        {
            dbm.Table = TzTable.Posting;
            dbm.TopValue = topValue;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.Debet | TzPostingFilter.PostingOrder | TzPostingFilter.Credit
                | TzPostingFilter.AccountID | TzPostingFilter.PostingID | TzPostingFilter.CostID
                | TzPostingFilter.CostFID | TzPostingFilter.EmployeeFID | TzPostingFilter.ProjectFID
                | TzPostingFilter.VatID | TzPostingFilter.PostingText | TzPostingFilter.DebetQ
                | TzPostingFilter.CreditQ | TzPostingFilter.ExRate | TzPostingFilter.Tag | TzPostingFilter.PostingDate;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.AccountNo | TzPostingFrnFilter.AccountName | TzPostingFrnFilter.AccountFID
                | TzPostingFrnFilter.CostFrnName | TzPostingFrnFilter.CostFrnNo | TzPostingFrnFilter.CostFrnFID
                | TzPostingFrnFilter.VatFrnName | TzPostingFrnFilter.PersonName | TzPostingFrnFilter.PersonNo | TzPostingFrnFilter.PersonFID
                | TzPostingFrnFilter.BankDetails | TzPostingFrnFilter.Currency | TzPostingFrnFilter.PostingType
                | TzPostingFrnFilter.PostingTypeLoc | TzPostingFrnFilter.PostTypeFID
                | TzPostingFrnFilter.EmployeeFName | TzPostingFrnFilter.ProjectFName;
        }

        /// <summary>
        /// Builds dt_VAT from the VAT codes of the current VAT period for the client, ordered by
        /// code. It then appends any VAT code that a posting in dt_Posting references but the
        /// period list lacks, so every posting's vatFID has a matching row.
        /// </summary>
        private static TzCommandError GetVATTable(TzNetClient TZ_CI, DataTable dt_Posting, ref DataTable dt_VAT)
        {
            TzCommandError ret_val = TzCommandError.None;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dt_VAT = null;
            dbm.Table = TzTable.Vat;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt | TzVATFrnFilter.VatPercent | TzVATFrnFilter.VatQuote | TzVATFrnFilter.VatAccountFID;
            dbm.Criteria.Add(TzVATFrnFilter.VatPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID);
            dbm.Criteria.Add(TzVATFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Order.Add(TzVATFilter.VatCode);
            ret_val = dbm.dbSelect(out dt_VAT);
            if (ret_val != TzCommandError.None)
                return ret_val;
            // Check if all vatID are loaded
            Dictionary<int, DataRow> vatLoaded = new Dictionary<int, DataRow>();
            foreach (DataRow drVAT in dt_VAT.Rows)
            {
                vatLoaded.Add((int)drVAT["vatID"], drVAT);
            }
            // A null dt_Posting returns only the period list.
            if (dt_Posting != null)
            {
                foreach (DataRow dr in dt_Posting.Rows)
                {
                    int vatID = (int)dr["vatFID"];
                    // -1 means a posting has no VAT code; codes already indexed are not reloaded.
                    if (vatID != -1 && (!vatLoaded.ContainsKey(vatID)))
                    {
                        TzDataTable dtVAT = null;
                        dbm.Table = TzTable.Vat;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzVATFilter.VatID, TzSQLOperator.Equal, vatID);
                        ret_val = dbm.dbSelect(out dtVAT);
                        if (ret_val != TzCommandError.None)
                            return ret_val;
                        if (dtVAT.Rows.Count > 0)
                        {
                            TzDataRow drVAT = dtVAT.Rows[0];
                            // The percentage, quote and account come from the posting row, so the
                            // added code shows the values the posting was made with. It is
                            // added to vatLoaded, so later postings with the same code reuse it.
                            drVAT[TzVATFilter.VatID].Value = dr["vatFID"];
                            drVAT[TzVATFrnFilter.VatPercent].Value = dr["vatPercent"];
                            drVAT[TzVATFrnFilter.VatQuote].Value = dr["vatQuote"];
                            drVAT[TzVATFrnFilter.VatAccountFID].Value = dr["vatAccountFID"];
                            drVAT.ExportToDataRow(dt_VAT);
                            // The exported row is taken as the last row of dt_VAT and indexed
                            // under its vatID.
                            vatLoaded.Add(vatID, dt_VAT.Rows[dt_VAT.Rows.Count - 1]);
                        }
                    }
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Returns every bank account of the client, with joined person, currency and bank names,
        /// the account count, the HBCI transaction counters and the HBCI public key.
        /// </summary>
        internal static TzCommandError GetBankSyncData(TzNetClient TZ_CI)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.BankAccount;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzBankAccountFrnFilter.BankPersonFID | TzBankAccountFrnFilter.BankCurrName | TzBankAccountFrnFilter.BankName
                | TzBankAccountFrnFilter.BankPersonName | TzBankAccountFrnFilter.BankAccCount | TzBankAccountFrnFilter.HBCITRXCountLast
                | TzBankAccountFrnFilter.HBCITRXCountTotal | TzBankAccountFrnFilter.HBCIPublicKey;
            dbm.Criteria.Add(TzBankAccountFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // The joined foreign fields are calculated for the client's current fiscal year.
            dbm.SetParam(TzFieldParam.CalcFrnFldOnFiscalYear, TZ_CI.FiscalYearID);
            TzDataTable dtBankSync; TzCommandError ret_val = dbm.dbSelect(out dtBankSync);
            if (ret_val != TzCommandError.None)
                return ret_val;
            // The bank account table is appended to the client's output, and an empty table is
            // still returned.
            TZ_CI.AddOutTable(dtBankSync);
            return TzCommandError.None;
        }
    }
}
