/*
 * Builds a financial statement report on top of the chart-of-accounts base report. CreateFilter
 * adds the statement's options, texts, dividend, reserve and visibility columns to the filter row.
 * GetFilter loads account balances for the current and previous fiscal years, collects the
 * chart-of-accounts tree into dtCOATreeView and picks default account codes. GetDataMember reads
 * those fields to derive currency rates, carry prior-year amounts forward and fill the breakdown
 * tables. The user-edited side tables and the computed results travel as one serialized DataSet in
 * the "tables" filter column, so a saved non-default filter is computed once and later reloaded
 * from that string. GetFilter must run before GetDataMember, because the compute path reads
 * dtAccount, dtPrevAccount and dtCOATreeView.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    class TzFinancialStatementReport : TzGLCOABaseReport
    {
        /// <summary>
        /// Set in GetDataMember. It is true when the stored "tables" DataSet lacks the Currency or
        /// the COATreeView table, meaning results have not yet been computed and stored for this
        /// filter. The compute path then runs and, for a non-default filter, the filter is saved.
        /// </summary>
        private bool _addMemberTables;

        /// <summary>
        /// Union of the rows FillCOABalance returns for every chart-of-accounts row of the ledger,
        /// so one code can appear once per chart. Lookups therefore narrow it with coaFID. It stays
        /// null when the ledger has no chart rows.
        /// </summary>
        private DataTable dtCOATreeView;
        /// <summary>
        /// Per-account balances for the current fiscal year's date range. GetFilter fills it and
        /// GetDataMember groups it by currency.
        /// </summary>
        private DataTable dtAccount;
        /// <summary>
        /// Per-account balances for the previous fiscal year, or a copy of dtAccount when the
        /// previous fiscal year ID equals the current one.
        /// </summary>
        private DataTable dtPrevAccount;

        internal override TzReportType Type => TzReportType.FinancialStatementReport;

        /// <summary>
        /// Extends the base filter with this report's columns and seeds their values on FilterRow.
        /// The base result is returned unchanged, since the additions here do not alter it.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            var rc = base.CreateFilter(TZ_CI);

            // "tables" holds DBNull after this line. GetFilter sees it as empty and fills it with
            // the serialized default side tables on first use.
            ReportFilter.Columns.Add("tables", typeof(string));
            ReportFilter.Columns.Add("fulltime", typeof(int));
            // The column is added as "fulltime" but written as "fullTime". Column lookup by name
            // falls back to a case-insensitive match, so both names reach the same column.
            FilterRow["fullTime"] = 0;
            ReportFilter.Columns.Add("prevFullTime", typeof(int));
            FilterRow["prevFullTime"] = 0;
            ReportFilter.Columns.Add("dividentDate", typeof(DateTime));
            ReportFilter.Columns.Add("dividentAmount", typeof(decimal));
            ReportFilter.Columns.Add("prevDividentDate", typeof(DateTime));
            ReportFilter.Columns.Add("prevDividentAmount", typeof(decimal));
            ReportFilter.Columns.Add("declarationDate", typeof(DateTime));
            FilterRow["dividentDate"] = DateTime.Today;
            FilterRow["dividentAmount"] = 0m;
            // MinValue and 0 stand for "no previous dividend". GetDataMember later overwrites the
            // prev values from the prior year's saved filter, or resets them to these same values
            // when none exists.
            FilterRow["prevDividentDate"] = DateTime.MinValue;
            FilterRow["prevDividentAmount"] = 0m;
            FilterRow["declarationDate"] = DateTime.Today;
            ReportFilter.Columns.Add("profitCFCode", typeof(string));
            ReportFilter.Columns.Add("annualCode", typeof(string));
            ReportFilter.Columns.Add("profitCFBalance", typeof(decimal));
            ReportFilter.Columns.Add("annualBalance", typeof(decimal));
            ReportFilter.Columns.Add("profitCFPrevBalance", typeof(decimal));
            ReportFilter.Columns.Add("annualPrevBalance", typeof(decimal));            
            ReportFilter.Columns.Add("legalReserveCode", typeof(string));
            ReportFilter.Columns.Add("freeReserveCode", typeof(string));
            ReportFilter.Columns.Add("freeReserveBalance", typeof(decimal));
            ReportFilter.Columns.Add("legalReserveBalance", typeof(decimal));
            ReportFilter.Columns.Add("freeReservePrevBalance", typeof(decimal));
            ReportFilter.Columns.Add("legalReservePrevBalance", typeof(decimal));
            // An empty code means no code has been chosen yet, and GetFilter replaces it with a
            // default found in the tree. All eight balances are placeholders that GetDataMember
            // overwrites from the selected codes.
            FilterRow["profitCFCode"] = string.Empty;
            FilterRow["annualCode"] = string.Empty;
            FilterRow["profitCFBalance"] = 0;
            FilterRow["annualBalance"] = 0;
            FilterRow["profitCFPrevBalance"] = 0;
            FilterRow["annualPrevBalance"] = 0;
            FilterRow["legalReserveCode"] = string.Empty;
            FilterRow["freeReserveCode"] = string.Empty;
            FilterRow["freeReserveBalance"] = 0;
            FilterRow["legalReserveBalance"] = 0;
            FilterRow["freeReservePrevBalance"] = 0;
            FilterRow["legalReservePrevBalance"] = 0;
            // Flags are added only when absent, so a column already defined on the filter keeps
            // its type and value. Every newly added flag starts true, so each section and page
            // break is on by default.
            foreach (var columnName in new List<string>(new[]
                    {
                        "isWithPrevYear",
                        "isWithPercentage",                        
                        "isPrinciplesVisible",
                        "isBreakDownVisible",
                        "isInventoriesVisible",
                        "isPropertyAndEquipmentVisible",
                        "isAccrualsVisible",
                        "isOperatingExpensesVisible",
                        "isExplanationsVisible",                        
                        "isShareRatingVisible",
                        "isShareholdingsVisible",
                        "isExRateVisible",
                        "isLiabilitiesVisible",
                        "isLoanVisible",
                        "isReservesVisible",
                        "isOtherVisible",
                        "isFTEVisible",
                        "isProfitSharingVisible",
                        "isDeclarationVisible",
                        "isInventoriesPageBreak",
                        "isPropertyAndEquipmentPageBreak",
                        "isAccrualsPageBreak",
                        "isOperatingExpensesPageBreak",
                        "isShareRatingPageBreak",
                        "isShareholdingsPageBreak",
                        "isExRatePageBreak",
                        "isLiabilitiesPageBreak",
                        "isLoanPageBreak"
            }))
            {
                if(ReportFilter.Columns.Contains(columnName)) continue;
                ReportFilter.Columns.Add(columnName, typeof(bool));
                FilterRow[columnName] = true;
            }
            // Free-text columns for headings, signatures and comment blocks. As with the flags,
            // existing columns are skipped and new ones start as empty strings.
            var stTypes = new List<string>(new[]{
                "client",
                "role1Text",
                "name1Text",
                "role2Text",
                "name2Text",
                "balanceTitleText",
                "incomeTitleText",
                "appendixText",
                "principlesText",
                "principlesComments",
                "breakdownText",
                "breakdownComments",
                "breakdownInventoriesText",
                "breakdownPropertiesAndEquipmentText",
                "breakdownAccrualsText",
                "breakdownOperatingExpensesText",
                "explanationsText",
                "explanationsComments",
                "shareRatingText",
                "shareholdingsText",
                "exRateText",
                "liabilitiesText",
                "loanText",
                "reservesText",
                "otherText",
                "otherComments",
                "workforceText",
                "fteText",
                "profitSharingText",
                "profitSharingComments",
                "profitSharingComments2",
                "declarationText",
                "declarationComments",
                "declarationPlace",
                "declarationNameOfSigner"
            });
            foreach (var columnName in stTypes)
            {
                if (ReportFilter.Columns.Contains(columnName)) continue;
                ReportFilter.Columns.Add(columnName, typeof(string));
                FilterRow[columnName] = string.Empty;
            }
            return rc;
        }

        /// <summary>
        /// Runs after the base filter loads. It seeds the side tables, computes both years'
        /// balances and builds dtCOATreeView for GetDataMember. The first non-OK result from any
        /// query stops the method and is returned as is.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            var rc = base.GetFilter(TZ_CI, dtFilter);
            if (rc != TzCommandError.OK) return rc;

            // Convert.ToString turns DBNull into an empty string, so a first load lands here.
            // Eight empty side tables with their default schemas are then serialized into
            // "tables"; a stored value is left untouched.
            if (string.IsNullOrWhiteSpace(System.Convert.ToString(FilterRow["tables"])))
            {
                var ds = new DataSet();
                ds.Tables.Add(CreateInsuranceLoans());
                ds.Tables.Add(CreateThirdPartyLiabilities());
                ds.Tables.Add(CreateShareRatings());
                ds.Tables.Add(CreateShareholdings());
                ds.Tables.Add(CreateBreakdownTable("Inventories"));
                ds.Tables.Add(CreateBreakdownTable("PropertyAndEquipment"));
                ds.Tables.Add(CreateBreakdownTable("Accruals"));
                ds.Tables.Add(CreateBreakdownTable("OperatingExpenses"));
                FilterRow["tables"] = TzReportUtils.DSToString(ds);
            }
            //--> Get all Charts of Accounts and calculate the balance because accounts can have been imducted more then once under differents codes and we want to avoid duplicated accounts
            var dbManager = new TzDBManager(TZ_CI, false);
            // Selects every chart-of-accounts tree row whose LedgerFID equals the client ID,
            // across all charts of that ledger.
            dbManager.Table = TzTable.GLCOATreeView;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzCOAFilter.LedgerFID, TzSQLOperator.Equals, TZ_CI.ClientID);
            DataTable dtCOA = null;
            rc = dbManager.dbSelect(out dtCOA);
            if (rc != TzCommandError.OK) return rc;
            DataTable dtAT = null;
            // dtAT supplies the account IDs whose balances are requested below.
            rc = OnAT.GetAccountTable(TZ_CI, ref dtAT, TZ_CI.ClientID);
            if (rc != TzCommandError.OK) return rc;
            var dateFrom = DateTime.Now;
            var dateUntil = DateTime.Now;
            // The DateTime.Now values are only initial values; GetDates replaces them with the
            // current fiscal year's range.
            rc = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (rc != TzCommandError.OK) return rc;
            rc = TzReportCalculator.GetAccountsBalance(TZ_CI, true, SQLTransaction.TableColumnToArray(dtAT, TzAccountFilter.ID), dateFrom, dateUntil, ref dtAccount);
            if (rc != TzCommandError.OK) return rc;
            // When both fiscal year IDs are equal, previous-year figures equal the current ones.
            // The copy makes every prevBalance mirror its balance.
            if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
            {
                var prevDateFrom = DateTime.Now;
                var prevDateUntil = DateTime.Now;
                rc = SQLTransaction.GetDates(TZ_CI, ref prevDateFrom, ref prevDateUntil, TZ_CI.PreviousFiscalYearID);
                if (rc != TzCommandError.OK) return rc;
                rc = TzReportCalculator.GetAccountsBalance(TZ_CI, true, SQLTransaction.TableColumnToArray(dtAT, TzAccountFilter.ID), prevDateFrom, prevDateUntil, ref dtPrevAccount);
                if (rc != TzCommandError.OK) return rc;
            }
            else
            {
                dtPrevAccount = dtAccount.Copy();
            }
            // Each chart row is balanced on its own. Clone copies only the schema and ImportRow
            // adds this one row, so FillCOABalance receives a one-row table, and its result rows
            // are appended. The tree's schema comes from the first result.
            foreach (DataRow dr in dtCOA.Rows)
            {
                var dtDrSingle = dtCOA.Clone();
                dtDrSingle.ImportRow(dr);
                DataTable dtCOADR = null;
                rc = OnAT.FillCOABalance(TZ_CI, false, false, -1, -1, new TzDataTable(dtDrSingle), dtAccount, dtPrevAccount, new List<string>(), ref dtCOADR);
                if (rc != TzCommandError.OK) return rc;
                if (dtCOATreeView == null) dtCOATreeView = dtCOADR.Clone();
                foreach (DataRow drCOA in dtCOADR.Rows)
                {
                    dtCOATreeView.ImportRow(drCOA);
                }
            }
            AddOutReportFilterTable(TZ_CI, dtCOATreeView);
            // Defaults apply only while no code is stored, so a code the user chose is kept even
            // if the tree no longer contains it.
            if((string)FilterRow["profitCFCode"] == string.Empty)
            {
                // GetDefaultCode returns "2970" only when some tree row carries exactly that code.
                // Otherwise it returns an empty string and the code stays unset.
                FilterRow["profitCFCode"] = GetDefaultCode(dtCOATreeView, "2970");
            }
            if ((string)FilterRow["annualCode"] == string.Empty)
            {
                // annualCode starts from the same default as profitCFCode. It is then replaced by
                // the code of the first tree row matching balanceOrNominal = 0 AND type = 6, when
                // such a row exists.
                FilterRow["annualCode"] = GetDefaultCode(dtCOATreeView, "2970");
                var drAnnualResult = dtCOATreeView.Select("balanceOrNominal = 0 AND type = 6");
                if (drAnnualResult.Length != 0)
                    FilterRow["annualCode"] = drAnnualResult[0]["code"];
            }
            // The two reserve codes follow the same rule with their own defaults.
            if ((string)FilterRow["legalReserveCode"] == string.Empty)
                {
                FilterRow["legalReserveCode"] = GetDefaultCode(dtCOATreeView, "2900");
                }
            if ((string)FilterRow["freeReserveCode"] == string.Empty)
            {
                FilterRow["freeReserveCode"] = GetDefaultCode(dtCOATreeView, "2960");
            }
            return TzCommandError.OK;
        }

        /// <summary>
        /// Either computes the results and stores them in "tables" (default filter, or first run),
        /// or reloads Currency and COATreeView from "tables". Both branches then publish the eight
        /// side tables and the currency table through AddOutReportTable.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            var rc = TzCommandError.OK;

            var dbManager = new TzDBManager(TZ_CI, false);
            DataTable dtCurrency = null;
            // The string was written by GetFilter, or by an earlier run of this method with the
            // computed tables added.
            var ds = TzReportUtils.StringToDS((string)FilterRow["tables"]);
            _addMemberTables = !ds.Tables.Contains("Currency") || !ds.Tables.Contains("COATreeView");
            // CheckDataTable returns detached working tables that carry the current schema, so the
            // edits below do not change ds.
            var dtInsuranceLoans = CheckDataTable(ds, "InsuranceLoans");
            var dtThirdPartyLiabilities = CheckDataTable(ds, "ThirdPartyLiabilities");
            var dtShareRatings = CheckDataTable(ds, "ShareRatings");
            var dtShareholdings = CheckDataTable(ds, "Shareholdings");
            var dtInventories = CheckDataTable(ds, "Inventories");
            var dtPropertyAndEquipment = CheckDataTable(ds, "PropertyAndEquipment");
            var dtAccruals = CheckDataTable(ds, "Accruals");
            var dtOperatingExpenses = CheckDataTable(ds, "OperatingExpenses");
            // A default filter is recomputed on every run and is never saved here. A non-default
            // filter is computed once, saved, and afterwards read from the cache while both
            // Currency and COATreeView are present.
            if (IsDefault || _addMemberTables)
            {
                var dateFrom = DateTime.Now;
                var dateUntil = DateTime.Now;
                rc = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
                if (rc != TzCommandError.OK) return rc;
                var prevDateFrom = DateTime.Now;
                var prevDateUntil = DateTime.Now;
                rc = SQLTransaction.GetDates(TZ_CI, ref prevDateFrom, ref prevDateUntil, TZ_CI.PreviousFiscalYearID);
                if (rc != TzCommandError.OK) return rc;
                // Both years' ranges and useForPreviousYear are set before base.GetDataMember
                // runs, so that call sees them.
                FilterRow["dateFrom"] = dateFrom;
                FilterRow["dateUntil"] = dateUntil;
                FilterRow["prevDateFrom"] = prevDateFrom;
                FilterRow["prevDateUntil"] = prevDateUntil;
                FilterRow["useForPreviousYear"] = true;
                rc = base.GetDataMember(TZ_CI);
                if (rc != TzCommandError.OK) return rc; //<-- To calculate valuation
                //---> Filter currency
                TzDataTable dtDefaultCurrency = null;
                // Reads the default currency from the Ledger table and uses the first returned
                // row. An empty result makes Rows[0] throw.
                dbManager.Table = TzTable.Ledger;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzIsDefaultFilter.CurrencyFID;
                dbManager.FrnFlt = dbManager.FrnFlt.Empty;
                dbManager.Criteria.Add(TzIsDefaultFilter.FiscalYearFID, TzSQLOperator.Equals, TZ_CI.ClientID);
                rc = dbManager.dbSelect(out dtDefaultCurrency);
                if (rc != TzCommandError.OK) return rc;
                var currencyDefaultFID = dtDefaultCurrency.Rows[0][TzIsDefaultFilter.CurrencyFID].IntValue;
                // The key is a non-default currency ID. The array holds four sums: [0] current
                // balance, [1] current balanceFC, [2] previous balance, [3] previous balanceFC.
                // For example, two current-year rows of one currency with balance 100 and 50 and
                // balanceFC 90 and 45 give [0]=150 and [1]=135.
                var dictionary = new Dictionary<int, decimal[]>();
                foreach (DataRow drAccount in dtAccount.Rows)
                {
                    var currencyFID = (int)drAccount["currencyFID"];
                    if (currencyFID != currencyDefaultFID)
                    {
                        decimal[] balanceCurrencyDefault;
                        if (dictionary.ContainsKey(currencyFID))
                        {
                            balanceCurrencyDefault = dictionary[currencyFID];
                        }
                        else
                        {
                            balanceCurrencyDefault = new decimal[4];
                            dictionary.Add(currencyFID, balanceCurrencyDefault);
                        }
                        balanceCurrencyDefault[0] += (decimal)drAccount["balance"];
                        balanceCurrencyDefault[1] += (decimal)drAccount["balanceFC"];
                    }
                }
                foreach (DataRow drPrevAccount in dtPrevAccount.Rows)
                {
                    var currencyFID = (int)drPrevAccount["currencyFID"];
                    if (currencyFID != currencyDefaultFID)
                    {
                        // The indexer needs the currency to have appeared in the current-year loop
                        // above. A currency found only in previous-year rows raises
                        // KeyNotFoundException.
                        var balanceCurrencyDefault = dictionary[currencyFID];
                        balanceCurrencyDefault[2] += (decimal)drPrevAccount["balance"];
                        balanceCurrencyDefault[3] += (decimal)drPrevAccount["balanceFC"];
                    }
                }
                dbManager.Table = TzTable.Currency;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzCurrencyFilter.ID | TzCurrencyFilter.Unit | TzCurrencyFilter.Rate | TzCurrencyFilter.LongName | TzCurrencyFilter.ShortName;
                // Only currencies holding at least one current-year account row are loaded,
                // through an In criterion on the dictionary keys.
                dbManager.Criteria.Add(TzCurrencyFilter.ID, TzSQLOperator.In, dictionary.Keys.ToArray());
                rc = dbManager.dbSelect(out dtCurrency);
                if (rc != TzCommandError.OK) return rc;
                dtCurrency.Columns.Add("balance", typeof(decimal));
                dtCurrency.Columns.Add("balanceFC", typeof(decimal));
                dtCurrency.Columns.Add("prevBalance", typeof(decimal));
                dtCurrency.Columns.Add("prevBalanceFC", typeof(decimal));
                dtCurrency.Columns.Add("prevRate", typeof(decimal));
                foreach (DataRow drCurrency in dtCurrency.Rows)
                {
                    var balanceCurrencyDefault = dictionary[(int)drCurrency["currencyID"]];
                    // rate is overwritten with the value TzFormat.CalcRate derives from the summed
                    // balances, the unit and the stored rate. prevRate two lines below then
                    // receives this replaced rate as its last argument, so the order of these
                    // lines matters.
                    drCurrency["rate"] = TzFormat.CalcRate(balanceCurrencyDefault[0], balanceCurrencyDefault[1], (decimal)drCurrency["unit"], (decimal)drCurrency["rate"]);
                    drCurrency["balance"] = balanceCurrencyDefault[0];
                    drCurrency["balanceFC"] = balanceCurrencyDefault[1];
                    drCurrency["prevRate"] = TzFormat.CalcRate(balanceCurrencyDefault[2], balanceCurrencyDefault[3], (decimal)drCurrency["unit"], (decimal)drCurrency["rate"]);
                    // "prevbalance" reaches the prevBalance column through case-insensitive name
                    // lookup.
                    drCurrency["prevbalance"] = balanceCurrencyDefault[2];
                    drCurrency["prevBalanceFC"] = balanceCurrencyDefault[3];
                }
                //<--- Filter currency
                var dividentDate = DateTime.MinValue;
                decimal dividentAmount = 0;
                decimal fullTime = 0;
                if (TZ_CI.PreviousFiscalYearID != TZ_CI.FiscalYearID)
                {
                    // Finds this report's saved filters for the ledger in the previous fiscal
                    // year, sorted newest first by creation date. Only the newest is used.
                    dbManager.Table = TzTable.ReportFilter;
                    dbManager.SelFlt = dbManager.SelFlt.Empty;
                    dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzReportFilterFrnFilter.CreationDate | TzReportFilterFrnFilter.TemplateFID;
                    dbManager.Criteria.Add(TzReportFilterFilter.ID, TzSQLOperator.Equals, ID);
                    dbManager.Criteria.Add(TzReportFilterFilter.LedgerFID, TzSQLOperator.Equals, TZ_CI.ClientID);
                    dbManager.Criteria.Add(TzReportFilterFrnFilter.FiscalYearFID, TzSQLOperator.Equals, TZ_CI.PreviousFiscalYearID);
                    dbManager.Order.Add(TzReportFilterFilter.CreationDate, SortOrder.Descending);
                    DataTable dtReportFilter = null;
                    rc = dbManager.dbSelect(out dtReportFilter);
                    if (rc != TzCommandError.OK) return rc;
                    if (dtReportFilter.Rows.Count > 0)
                    {
                        DataTable prevDtFilter = null;
                        // filterBody holds the saved filter table as bytes. Its first row supplies
                        // last year's dividend and fullTime values, and its "tables" string
                        // supplies last year's side tables.
                        rc = SQLTransaction.GetTableFromBytes((byte[])dtReportFilter.Rows[0]["filterBody"], "ReportFilter", ref prevDtFilter);
                        dividentAmount = (decimal)prevDtFilter.Rows[0]["dividentAmount"];
                        dividentDate = (DateTime)prevDtFilter.Rows[0]["dividentDate"];
                        fullTime = (int)prevDtFilter.Rows[0]["fullTime"];
                        var prevDs = TzReportUtils.StringToDS((string)prevDtFilter.Rows[0]["tables"]);
                        var prevDtInsuranceLoans = CheckDataTable(prevDs, "InsuranceLoans");
                        var prevDtThirdPartyLiabilities = CheckDataTable(prevDs, "ThirdPartyLiabilities");
                        var prevDtShareRatings = CheckDataTable(prevDs, "ShareRatings");
                        var prevDtShareholdings = CheckDataTable(prevDs, "Shareholdings");
                        // Rows are matched by their name column. The amount, plus difference or
                        // participation for the last two tables, is copied into the matching prev
                        // columns.
                        FillPrevAmount(dtInsuranceLoans, prevDtInsuranceLoans, "companyName", "amount");
                        FillPrevAmount(dtThirdPartyLiabilities, prevDtThirdPartyLiabilities, "partyName", "amount");
                        FillPrevAmount(dtShareRatings, prevDtShareRatings, "companyName", "amount", "difference");
                        FillPrevAmount(dtShareholdings, prevDtShareholdings, "companyName", "amount", "participation");
                    }
                }
                FilterRow["prevDividentDate"] = dividentDate;
                FilterRow["prevDividentAmount"] = dividentAmount;
                FilterRow["prevFullTime"] = fullTime;
                // Balances of the selected codes. An empty code, or one missing from the selected
                // chart, yields 0.
                FilterRow["profitCFBalance"] = GetBalance(dtCOATreeView, (string)FilterRow["profitCFCode"]);
                FilterRow["annualBalance"] = GetBalance(dtCOATreeView, (string)FilterRow["annualCode"]);
                FilterRow["profitCFPrevBalance"] = GetPrevBalance(dtCOATreeView, (string)FilterRow["profitCFCode"]);
                FilterRow["annualPrevBalance"] = GetPrevBalance(dtCOATreeView, (string)FilterRow["annualCode"]);
                FilterRow["freeReserveBalance"] = GetBalance(dtCOATreeView, (string)FilterRow["freeReserveCode"]);
                FilterRow["legalReserveBalance"] = GetBalance(dtCOATreeView, (string)FilterRow["legalReserveCode"]);
                FilterRow["freeReservePrevBalance"] = GetPrevBalance(dtCOATreeView, (string)FilterRow["freeReserveCode"]);
                FilterRow["legalReservePrevBalance"] = GetPrevBalance(dtCOATreeView, (string)FilterRow["legalReserveCode"]);
                // difference is recomputed after FillPrevAmount copied last year's difference into
                // prevDifference, so the two years stay apart. For example, amount 1200 and
                // purchaseAmount 1000 give a difference of 200.
                foreach (var row in dtShareRatings.Rows)
                {
                    var dr = (DataRow)row;
                    dr["difference"] = ((decimal)dr["amount"] - (decimal)dr["purchaseAmount"]);
                }
                // Each breakdown row names a chart code; its current and previous balances are
                // looked up in the tree.
                FillBreakDownTable(dtInventories, dtCOATreeView);
                FillBreakDownTable(dtPropertyAndEquipment, dtCOATreeView);
                FillBreakDownTable(dtAccruals, dtCOATreeView);
                FillBreakDownTable(dtOperatingExpenses, dtCOATreeView);
                // A DataTable can belong to only one DataSet, so copies go into the new set while
                // the working tables stay free for AddOutReportTable below. Later runs look for
                // the currency and data member tables under the names Currency and COATreeView.
                ds = new DataSet();
                ds.Tables.Add(dtInsuranceLoans.Copy());
                ds.Tables.Add(dtThirdPartyLiabilities.Copy());
                ds.Tables.Add(dtShareRatings.Copy());
                ds.Tables.Add(dtShareholdings.Copy());
                ds.Tables.Add(dtInventories.Copy());
                ds.Tables.Add(dtPropertyAndEquipment.Copy());
                ds.Tables.Add(dtAccruals.Copy());
                ds.Tables.Add(dtOperatingExpenses.Copy());
                ds.Tables.Add(dtCurrency.Copy());
                ds.Tables.Add(m_dataMember.Copy());
                FilterRow["tables"] = TzReportUtils.DSToString(ds);
                // Saving a non-default filter right after its first computation makes the next run
                // take the cached branch.
                if (!IsDefault && _addMemberTables)
                {
                    rc = SaveReportFilter(TZ_CI);
                    if (rc != TzCommandError.OK) return rc;
                }
            }
            else
            {
                // In the cached path base.GetDataMember is not called. The data member and
                // currency table are the ones stored with the filter, so their figures are those
                // computed when it was saved.
                dtCurrency = ds.Tables["Currency"].Copy();
                m_dataMember = ds.Tables["COATreeView"].Copy();
            }
            // Runs in both branches; in the cached branch the side tables are CheckDataTable
            // copies of the stored set.
            AddOutReportTable(TZ_CI, dtInsuranceLoans);
            AddOutReportTable(TZ_CI, dtThirdPartyLiabilities);
            AddOutReportTable(TZ_CI, dtShareRatings);
            AddOutReportTable(TZ_CI, dtShareholdings);
            AddOutReportTable(TZ_CI, dtInventories);
            AddOutReportTable(TZ_CI, dtPropertyAndEquipment);
            AddOutReportTable(TZ_CI, dtAccruals);
            AddOutReportTable(TZ_CI, dtOperatingExpenses);
            AddOutReportTable(TZ_CI, dtCurrency);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Returns code when at least one row has exactly that code, otherwise an empty string. The
        /// code is placed inside single quotes in the filter expression.
        /// </summary>
        public string GetDefaultCode(DataTable dt, string code)
        {
            if (dt.Select($"code = '{code}'").Length != 0) return code;
            return string.Empty;
        }

        private decimal GetBalance(DataTable dt, string code)
        {
            return GetBalanceGeneric(dt, code, "balance");
        }

        private decimal GetPrevBalance(DataTable dt, string code)
        {
            return GetBalanceGeneric(dt, code, "prevBalance");
        }

        /// <summary>
        /// Filters by code and by FilterRow's coaFID because the tree mixes all charts of the
        /// ledger. For example, code "1000" present in charts 3 and 5 with coaFID 3 selects chart
        /// 3's row. The first match's column is returned, or 0 when nothing matches or dt is null.
        /// </summary>
        private decimal GetBalanceGeneric(DataTable dt, string code, string balanceColumnName)
        {
            if (dt == null) return 0m;
            var balance = 0m;
            var drCOAData = dt.Select($"code = '{code}' AND coaFID = {FilterRow["coaFID"]}");
            if (drCOAData.Length != 0)
                balance = (decimal)drCOAData[0][balanceColumnName];
            return balance;
        }

        /// <summary>
        /// Returns a detached table of the given name with at least the default columns. The name
        /// must be one of the eight side-table names; any other leaves dtDefault null, and Copy
        /// throws NullReferenceException.
        /// </summary>
        private DataTable CheckDataTable(DataSet ds, string name)
        {
            var dt = ds.Tables[name];
            DataTable dtDefault = null;
            if (name == "InsuranceLoans")
                dtDefault = CreateInsuranceLoans();
            else if (name == "ThirdPartyLiabilities")
                dtDefault = CreateThirdPartyLiabilities();
            else if (name == "ShareRatings")
                dtDefault = CreateShareRatings();
            else if (name == "Shareholdings")
                dtDefault = CreateShareholdings();
            else if(name == "Inventories" || name == "PropertyAndEquipment" || name == "Accruals" || name == "OperatingExpenses")
                dtDefault = CreateBreakdownTable(name);
            dtDefault = dtDefault.Copy();
            // A missing table becomes the empty default. A present one is copied, and each absent
            // default column is added with the default's type and DefaultValue; extra stored
            // columns are kept.
            if (dt == null)
            {
                dt = dtDefault;
            }
            else
            {
                dt = dt.Copy();
                foreach (DataColumn column in dtDefault.Columns)
                {
                    if (!dt.Columns.Contains(column.ColumnName))
                    {
                        DataColumn dataColumn = new DataColumn(column.ColumnName, column.DataType);
                        dataColumn.DefaultValue = column.DefaultValue;
                        dt.Columns.Add(dataColumn);
                    }                    
                }
            }
            return dt;
        }

        /// <summary>
        /// Insurance loans side table. GetDataMember matches rows to the previous year by
        /// companyName and copies amount into prevAmount.
        /// </summary>
        public DataTable CreateInsuranceLoans()
        {            
            var dt = new DataTable("InsuranceLoans");
            dt.Columns.AddRange(new[]
            {
                new DataColumn("companyName", typeof(string)),
                new DataColumn("amount", typeof(decimal)),
                new DataColumn("prevAmount", typeof(decimal))
                });
            dt.Columns["companyName"].DefaultValue = string.Empty;
            dt.Columns["amount"].DefaultValue = 0;
            dt.Columns["prevAmount"].DefaultValue = 0;
            return dt;
        }

        /// <summary>
        /// Same layout as the insurance loans table, matched to the previous year by partyName
        /// instead.
        /// </summary>
        public DataTable CreateThirdPartyLiabilities()
        {
            var dt = new DataTable("ThirdPartyLiabilities");
            dt.Columns.AddRange(new[]
            {
                new DataColumn("partyName", typeof(string)),
                new DataColumn("amount", typeof(decimal)),
                new DataColumn("prevAmount", typeof(decimal))
                });
            dt.Columns["partyName"].DefaultValue = string.Empty;
            dt.Columns["amount"].DefaultValue = 0;
            dt.Columns["prevAmount"].DefaultValue = 0;
            return dt;
        }

        /// <summary>
        /// purchaseAmount has no default value. GetDataMember sets difference to amount minus
        /// purchaseAmount, and FillPrevAmount fills prevAmount and prevDifference.
        /// </summary>
        public DataTable CreateShareRatings()
        {
            var dt = new DataTable("ShareRatings");
            dt.Columns.AddRange(new[]
            {
                new DataColumn("companyName", typeof(string)),
                new DataColumn("amount", typeof(decimal)),
                new DataColumn("purchaseAmount", typeof(decimal)),
                new DataColumn("prevAmount", typeof(decimal)),
                new DataColumn("difference", typeof(decimal)),
                new DataColumn("prevDifference", typeof(decimal))
                });
            dt.Columns["companyName"].DefaultValue = string.Empty;
            dt.Columns["amount"].DefaultValue = 0;
            dt.Columns["difference"].DefaultValue = 0;
            dt.Columns["prevAmount"].DefaultValue = 0;
            dt.Columns["prevDifference"].DefaultValue = 0;
            return dt;
        }

        /// <summary>
        /// Matched by companyName; FillPrevAmount copies amount and participation into prevAmount
        /// and prevParticipation.
        /// </summary>
        public DataTable CreateShareholdings()
        {
            var dt = new DataTable("Shareholdings");
            dt.Columns.AddRange(new[]
            {
                new DataColumn("companyName", typeof(string)),
                new DataColumn("amount", typeof(decimal)),
                new DataColumn("prevAmount", typeof(decimal)),
                new DataColumn("participation", typeof(decimal)),
                new DataColumn("prevParticipation", typeof(decimal))
            });
            dt.Columns["companyName"].DefaultValue = string.Empty;
            dt.Columns["amount"].DefaultValue = 0;
            dt.Columns["prevAmount"].DefaultValue = 0;
            dt.Columns["participation"].DefaultValue = 0;
            dt.Columns["prevParticipation"].DefaultValue = 0;
            return dt;
        }

        /// <summary>
        /// Shared schema of the four breakdown tables. code selects a chart account, comment is
        /// free text, and both balances are filled by FillBreakDownTable.
        /// </summary>
        public DataTable CreateBreakdownTable(string name)
        {
            var dt = new DataTable(name);
            dt.Columns.AddRange(new[]
            {
                new DataColumn("code", typeof(string)),
                new DataColumn("comment", typeof(string)),
                new DataColumn("balance", typeof(decimal)),
                new DataColumn("prevBalance", typeof(decimal))
                });
            dt.Columns["code"].DefaultValue = string.Empty;
            dt.Columns["comment"].DefaultValue = string.Empty;
            dt.Columns["balance"].DefaultValue = 0m;
            dt.Columns["prevBalance"].DefaultValue = 0m;
            return dt;
        }
        
        /// <summary>
        /// Overwrites balance and prevBalance on every row from the given tree. A code absent from
        /// the selected chart gets 0. The parameter hides the field of the same name.
        /// </summary>
        public void FillBreakDownTable(DataTable dt, DataTable dtCOATreeView)
        {
            foreach (DataRow dr in dt.Rows)
            {
                var code = (string)dr["code"];
                dr["balance"] = GetBalance(dtCOATreeView, code);
                dr["prevBalance"] = GetPrevBalance(dtCOATreeView, code);
            }
        }

        /// <summary>
        /// For each row, takes the first prior-year row whose comapreColumnName value is equal, and
        /// copies each listed column into its "prev" counterpart. Rows without a match keep their
        /// current prev values.
        /// </summary>
        public void FillPrevAmount(DataTable dt, DataTable prevDt, string comapreColumnName, params string[] columns)
        {
            foreach (DataRow dr in dt.Rows)
            {
                // Apostrophes are doubled so the value stays one quoted literal in the filter
                // expression; for example A'B becomes A''B.
                var compareValue = System.Convert.ToString(dr[comapreColumnName]).Replace("'", "''");
                var drs = prevDt.Select(string.Format("{0} = '{1}'", comapreColumnName, compareValue));
                if (drs.Length == 0) continue;
                foreach (var column in columns)
                {
                    // The target name is "prev" plus the column, resolved case-insensitively:
                    // "amount" reaches prevAmount and "difference" reaches prevDifference.
                    dr[$"prev{column}"] = drs[0][column];
                }                
            }
        }

        /// <summary>
        /// Reads the isDefault column of FilterRow, which must hold a bool.
        /// </summary>
        bool IsDefault => (bool)FilterRow["isDefault"];

        protected override bool SingleSavedFilter => true;
    }
}
