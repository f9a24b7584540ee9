/*
 * Builds a chart-of-accounts report with a configurable number of amount columns (twelve by
 * default), each driven by its own set of per-column filter fields. CreateFilter adds those fields
 * to the single filter row. GetFilter turns each column's date jokers into concrete dates.
 * GetDataMember then fetches one source table per column into m_amountTables, and
 * OnFillAmountFields copies each account's figure from those tables into amount1..amountN. After
 * the amounts are filled, SetDifferenceAmounts gives every Solve column the balance left over
 * after all the other columns, or a script result built from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// The number of columns comes from ColumnCount, and every loop in the class runs from 1 to
    /// ColumnCount, so a subclass that overrides it changes all the field names together.
    /// </summary>
    internal abstract class TzMultiAmountReport : TzGLCOABaseReport
    {
        protected DataTable dtFiscalYear;

        protected virtual int ColumnCount => 12;

        /// <summary>
        /// Yields the names amount1 through amountN. With the default ColumnCount of 12, that is
        /// amount1..amount12.
        /// </summary>
        protected override string[] AmountFields
        {
            get
            {
                List<string> returnValue = new List<string>();
                for (int progress = 1; progress <= this.ColumnCount; progress++)
                {
                    returnValue.Add("amount" + progress);
                }

                return returnValue.ToArray();
            }
        }

        /// <summary>
        /// Holds one entry per column in column order, null where a column has no source data.
        /// OnFillAmountFields reads it by index progress - 1, so GetDataMember must add exactly one
        /// entry for each column, in order.
        /// </summary>
        private List<DataTable> m_amountTables = new List<DataTable>();
        /// <summary>
        /// Maps a 1-based column number to the formula text of a Solve column. It is filled in
        /// GetDataMember and read in SetDifferenceAmounts.
        /// </summary>
        private readonly Dictionary<int, string> ht_index_coaAmountScript = new Dictionary<int, string>();
        private readonly TzScriptManagerPolish_CoaAmount scriptManager = new TzScriptManagerPolish_CoaAmount();

        protected override bool RespectToBalance => false;

        /// <summary>
        /// Adds columnType1..columnTypeN to the columns the base class copies automatically.
        /// </summary>
        protected override List<string> GetAutoCopiedCoumns()
        {
            List<string> returnValue = base.GetAutoCopiedCoumns();
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                returnValue.Add("columnType" + progress);
            }

            return returnValue;
        }

        protected override Dictionary<string, string> GetAutoCopyFYDictionary()
        {
            return base.GetAutoCopyFYDictionary();
        }

        public override bool IsFiscalYearDependentFilter => false;

        /// <summary>
        /// The base call must succeed first, because the loops below write into Rows[0] of
        /// m_reportFilter. Each loop adds one field per column with a neutral default: type None,
        /// no fiscal year (-1), minimum dates, empty jokers, titles and formula, false flags, and
        /// no item (-1).
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError returnValue = base.CreateFilter(TZ_CI);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            // Starting every column at None means OnFillAmountFields and GetDataMember do nothing
            // for it until a type is set.
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnType" + progress, typeof(int));
                this.m_reportFilter.Rows[0]["columnType" + progress] = (int)TzAmountReportColumnType.None;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("fiscalYearFID" + progress, typeof(int));
                this.m_reportFilter.Rows[0]["fiscalYearFID" + progress] = -1;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("FY" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["FY" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("dateFrom" + progress, typeof(DateTime));
                this.m_reportFilter.Rows[0]["dateFrom" + progress] = DateTime.MinValue;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("dateUntil" + progress, typeof(DateTime));
                this.m_reportFilter.Rows[0]["dateUntil" + progress] = DateTime.MinValue;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("dateFromJoker" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["dateFromJoker" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("dateUntilJoker" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["dateUntilJoker" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnBalanceTitle" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnBalanceTitle" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnPLTitle" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnPLTitle" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnFormula" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnFormula" + progress] = string.Empty;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnIsPercentage" + progress, typeof(bool));
                this.m_reportFilter.Rows[0]["columnIsPercentage" + progress] = false;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnInclCompare" + progress, typeof(bool));
                this.m_reportFilter.Rows[0]["columnInclCompare" + progress] = false;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnItemFID" + progress, typeof(int));
                this.m_reportFilter.Rows[0]["columnItemFID" + progress] = -1;
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// Resolves every column's date range in three passes. First it fills in missing jokers.
        /// Then it loads the client's fiscal years to anchor the jokers. Finally it converts each
        /// joker to dateFrom/dateUntil and looks up the fiscal year name that contains dateFrom.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError returnValue = base.GetFilter(TZ_CI, dtFilter);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                // A column needs new jokers when either one is blank, even if the other is set; in
                // that case both are replaced.
                if (this.m_reportFilter.Rows[0]["dateFromJoker" + progress].ToString().Trim() == string.Empty ||
                    this.m_reportFilter.Rows[0]["dateUntilJoker" + progress].ToString().Trim() == string.Empty)
                {
                    // With no fiscal year chosen, both jokers get a fixed pair of joker strings.
                    // Otherwise the column's stored dates are written back as dd/MM/yyyy text, so
                    // the joker pass below reproduces them.
                    if ((int)this.m_reportFilter.Rows[0]["fiscalYearFID" + progress] == -1)
                    {
                        this.m_reportFilter.Rows[0]["dateFromJoker" + progress] = "</</<";
                        this.m_reportFilter.Rows[0]["dateUntilJoker" + progress] = ">/>/>";
                    }
                    else
                    {
                        this.m_reportFilter.Rows[0]["dateFromJoker" + progress] =
                            ((DateTime)this.m_reportFilter.Rows[0]["dateFrom" + progress]).ToString("dd/MM/yyyy");
                        this.m_reportFilter.Rows[0]["dateUntilJoker" + progress] =
                            ((DateTime)this.m_reportFilter.Rows[0]["dateUntil" + progress]).ToString("dd/MM/yyyy");
                    }
                }
            }

            // All fiscal years of the client are loaded, ordered by start date. The table is kept
            // in dtFiscalYear for the name lookups here and in the balance-list subclass.
            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            dbManager.Table = TzTable.FiscalYear;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbManager.Order.Add(TzFiscalYearFilter.DateFrom);
            returnValue = dbManager.dbSelect(out this.dtFiscalYear);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            this.dtFiscalYear.TableName = "AllFiscalYears";
            // FY[0] assumes the client's current fiscal year is among the loaded rows. Its start
            // and end dates are the reference for resolving every joker.
            DataRow[] FY = this.dtFiscalYear.Select("fiscalYearID = " + TZ_CI.FiscalYearID);
            TzDateTimeJockerManager jockerManager = new TzDateTimeJockerManager(
                (DateTime)FY[0]["dateFrom"], (DateTime)FY[0]["dateUntil"]);
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                // A joker that cannot be resolved falls back to today's date, for the start and
                // the end alike.
                if (jockerManager.GetDate(
                    this.m_reportFilter.Rows[0]["dateFromJoker" + progress].ToString().Trim(),
                    out DateTime jockeryDate))
                {
                    this.m_reportFilter.Rows[0]["dateFrom" + progress] = jockeryDate;
                }
                else
                {
                    this.m_reportFilter.Rows[0]["dateFrom" + progress] = DateTime.Today;
                }

                if (jockerManager.GetDate(
                    this.m_reportFilter.Rows[0]["dateUntilJoker" + progress].ToString().Trim(),
                    out jockeryDate))
                {
                    this.m_reportFilter.Rows[0]["dateUntil" + progress] = jockeryDate;
                }
                else
                {
                    this.m_reportFilter.Rows[0]["dateUntil" + progress] = DateTime.Today;
                }

                // The date is written in invariant short format between # marks, the DataTable
                // expression syntax for a date literal. This makes the filter independent of the
                // current culture. The first fiscal year whose range contains dateFrom supplies
                // the name.
                DataRow[] columnFY = this.dtFiscalYear.Select(string.Format(
                    "dateFrom <= #{0}# AND dateUntil >= #{0}#",
                    ((DateTime)this.m_reportFilter.Rows[0]["dateFrom" + progress]).ToString(
                        "d", System.Globalization.CultureInfo.InvariantCulture)));

                // If no fiscal year contains the date, FY keeps its previous value, which is empty
                // when it comes from CreateFilter.
                if (columnFY.Length > 0)
                {
                    this.m_reportFilter.Rows[0]["FY" + progress] = columnFY[0]["name"];
                }
            }

            // Publishes the full fiscal year list alongside the report output under the name
            // AllFiscalYears.
            TzReportBase.AddOutReportFilterTable(TZ_CI, this.dtFiscalYear);
            return returnValue;
        }

        /// <summary>
        /// Loads the client's account IDs once and passes that list to each per-column calculation.
        /// Any database or calculator error stops the loop and is returned at once, before the base
        /// class runs.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError returnValue = TzCommandError.None;
            DataTable dtRefTable = null;
            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            dbManager.Table = TzTable.Account;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzAccountFilter.ID;
            dbManager.Criteria.Add(
                TzAccountFrnFilter.ClientFID,
                TzSQLOperator.Equal,
                TZ_CI.ClientID);

            returnValue = dbManager.dbSelect(out dtRefTable);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            IList accountFIDColumn = SQLTransaction.TableColumnToArray(
                dtRefTable,
                TzAccountFilter.ID);

            // Every path through the switch reaches the Add below. None, Solve and
            // Budget-without-item columns add null, which keeps m_amountTables aligned with column
            // numbers.
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                DataTable dtAmountRefTable = null;
                switch ((TzAmountReportColumnType)(int)this.FilterRow["columnType" + progress])
                {
                    case TzAmountReportColumnType.Balance:
                        returnValue = JalraRex.TzReportCalculator.GetAccountsBalance(
                            TZ_CI,
                            accountFIDColumn,
                            (DateTime)this.FilterRow["dateFrom" + progress],
                            (DateTime)this.FilterRow["dateUntil" + progress],
                            ref dtAmountRefTable);
                        if (returnValue != TzCommandError.None)
                        {
                            return returnValue;
                        }

                        break;
                    // A Budget column with an item reads all periods of that budget. The
                    // per-account sum by month happens later in GetBudget. The same dbManager is
                    // reused here with a new table and an added criterion.
                    case TzAmountReportColumnType.Budget:
                        if ((int)this.FilterRow["columnItemFID" + progress] != -1)
                        {
                            dbManager.Table = TzTable.BudgetPeriod;
                            dbManager.SelFlt = dbManager.SelFlt.All;
                            dbManager.Criteria.Add(
                                TzBudgetPeriodFilter.BudgetFID,
                                TzSQLOperator.Equal,
                                (int)this.FilterRow["columnItemFID" + progress]);
                            returnValue = dbManager.dbSelect(out dtAmountRefTable);
                            if (returnValue != TzCommandError.None)
                            {
                                return returnValue;
                            }
                        }

                        break;
                    case TzAmountReportColumnType.CostCenter:
                        returnValue = JalraRex.TzReportCalculator.GetCostCenterAmount(
                            TZ_CI,
                            accountFIDColumn,
                            (string)this.FilterRow["columnFrom" + progress],
                            (string)this.FilterRow["columnTo" + progress],
                            (DateTime)this.FilterRow["dateFrom" + progress],
                            (DateTime)this.FilterRow["dateUntil" + progress],
                            TZ_CI.ClientID,
                            ref dtAmountRefTable);
                        if (returnValue != TzCommandError.None)
                        {
                            return returnValue;
                        }

                        break;
                    case TzAmountReportColumnType.CostCenterBudget:
                        returnValue = JalraRex.TzReportCalculator.GetCostCenterBudget(
                            TZ_CI,
                            accountFIDColumn,
                            (string)this.FilterRow["columnFrom" + progress],
                            (string)this.FilterRow["columnTo" + progress],
                            (int)this.FilterRow["columnItemFID" + progress],
                            (DateTime)this.FilterRow["dateFrom" + progress],
                            (DateTime)this.FilterRow["dateUntil" + progress],
                            TZ_CI.ClientID,
                            ref dtAmountRefTable);
                        if (returnValue != TzCommandError.None)
                        {
                            return returnValue;
                        }

                        break;
                    // Solve columns fetch nothing here. Only their formula is recorded, because
                    // their value depends on the other columns and is set after them.
                    case TzAmountReportColumnType.Solve:
                        // Dictionary.Add throws if the same column number is already present.
                        this.ht_index_coaAmountScript.Add(progress, (string)this.FilterRow["columnFormula" + progress]);
                        break;
                    case TzAmountReportColumnType.None:
                        break;
                }

                this.m_amountTables.Add(dtAmountRefTable);
            }

            return base.GetDataMember(TZ_CI);
        }

        /// <summary>
        /// Replaces each column's balance and profit-and-loss titles with their localized text
        /// before the base class finishes the output data set.
        /// </summary>
        internal override TzCommandError FinalyzeDataSet(TzNetClient TZ_CI)
        {
            TzDSStringBuilder dsSB = TzReportUtils.GetReportStringBuilder(this.Type);
            dsSB.DS = TZ_CI.ds_out;
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.FilterRow["columnBalanceTitle" + progress] =
                    dsSB.ParseLocalizedText(this.FilterRow["columnBalanceTitle" + progress].ToString());
                this.FilterRow["columnPLTitle" + progress] =
                    dsSB.ParseLocalizedText(this.FilterRow["columnPLTitle" + progress].ToString());
            }

            return base.FinalyzeDataSet(TZ_CI);
        }

        /// <summary>
        /// Each amount is first reset to 0. A `continue` inside the switch skips to the next
        /// column, so a column with no table keeps that 0. Solve and None columns are left at 0
        /// here as well.
        /// </summary>
        protected override TzCommandError OnFillAmountFields(int accountFID, DataRow drAccount)
        {
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                drAccount["amount" + progress] = 0;
                DataTable dtAccountBalance = this.m_amountTables[progress - 1];
                switch ((TzAmountReportColumnType)(int)this.FilterRow["columnType" + progress])
                {
                    case TzAmountReportColumnType.Balance:
                        if (dtAccountBalance == null)
                        {
                            continue;
                        }

                        // columnIsCF is a per-column flag added by the balance-list subclass. It
                        // selects the balanceCF field of the account's first matching row instead
                        // of balance.
                        if ((bool)this.FilterRow["columnIsCF" + progress])
                        {
                            drAccount["amount" + progress] =
                                dtAccountBalance.Select("accountID = " + accountFID)[0]["balanceCF"];
                        }
                        else
                        {
                            drAccount["amount" + progress] =
                                dtAccountBalance.Select("accountID = " + accountFID)[0]["balance"];
                        }

                        break;
                    case TzAmountReportColumnType.Budget:
                        if (dtAccountBalance == null)
                        {
                            continue;
                        }

                        // Budget figures are summed over the months in the column's date range by
                        // GetBudget, not read as a single row.
                        drAccount["amount" + progress] = GetBudget(
                                dtAccountBalance,
                                drAccount,
                                accountFID,
                                (DateTime)this.FilterRow["dateFrom" + progress],
                                (DateTime)this.FilterRow["dateUntil" + progress]);
                        break;
                    case TzAmountReportColumnType.CostCenter:
                        if (dtAccountBalance == null)
                        {
                            continue;
                        }

                        drAccount["amount" + progress] =
                            dtAccountBalance.Select("accountFID = " + accountFID)[0]["amount"];
                        break;
                    case TzAmountReportColumnType.CostCenterBudget:
                    {
                        if (dtAccountBalance == null)
                        {
                            continue;
                        }

                        drAccount["amount" + progress] =
                            dtAccountBalance.Select("accountFID = " + accountFID)[0]["amount"];
                        // For credit accounts the sign is flipped: a positive 40 becomes -40 and a
                        // negative 25 becomes 25, while 0 stays 0.
                        if ((bool)drAccount["isCredit"])
                        {
                            if ((decimal)drAccount["amount" + progress] > 0)
                            {
                                drAccount["amount" + progress] = -Math.Abs((decimal)drAccount["amount" + progress]);
                            }
                            else
                            {
                                drAccount["amount" + progress] = Math.Abs((decimal)drAccount["amount" + progress]);
                            }
                        }

                        break;
                    }
                }
            }

            return base.OnFillAmountFields(accountFID, drAccount);
        }

        protected override void PostAmountCalculation(DataRow targetRow)
        {
            this.SetDifferenceAmounts(targetRow);
        }

        /// <summary>
        /// diff starts from the row's balance and subtracts every amount column, including the
        /// current values of Solve columns. For example, a balance of 100 with amount1 = 60, a
        /// Solve amount2 = 0 and amount3 = 30 gives diff = 10. Every Solve column first receives
        /// diff. If it has a formula, the script result replaces diff only when the script reports
        /// an empty error message.
        /// </summary>
        private void SetDifferenceAmounts(DataRow drAccount)
        {
            decimal diff = (decimal)drAccount["balance"];
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                diff -= (decimal)drAccount["amount" + progress];
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                if ((int)this.FilterRow["columnType" + progress] != (int)TzAmountReportColumnType.Solve)
                {
                    continue;
                }

                drAccount["amount" + progress] = diff;
                if (this.FilterRow["columnFormula" + progress].ToString().Trim() == string.Empty)
                {
                    continue;
                }

                string errorMessage;
                decimal amountSolved = this.scriptManager.GetAmount(
                    drAccount,
                    this.ht_index_coaAmountScript[progress],
                    out errorMessage);
                if (errorMessage == string.Empty)
                {
                    drAccount["amount" + progress] = amountSolved;
                }
            }
        }

        /// <summary>
        /// The difference amounts are set again for both rows after the base mirror logic runs, so
        /// Solve columns reflect the mirrored amounts.
        /// </summary>
        protected override void OnSetAmountsMirror(DataRow drAccountRow, DataRow drMirrorRow)
        {
            base.OnSetAmountsMirror(drAccountRow, drMirrorRow);
            this.SetDifferenceAmounts(drAccountRow);
            this.SetDifferenceAmounts(drMirrorRow);
        }

        /// <summary>
        /// Sums the account's budget periods whose month falls between the month of dateFrom and
        /// the month of dateUntil, both included. Days are ignored. For a range from month 3 to
        /// month 6 of one year, periods in months 3, 4, 5 and 6 count and months 2 and 7 are
        /// skipped. Expense and income accounts get the sum negated. The result is rounded to two
        /// decimals.
        /// </summary>
        private static decimal GetBudget(
            DataTable dtBudgetPeriod,
            DataRow drAccount,
            int accountFID,
            DateTime dateFrom,
            DateTime dateUntil)
        {
            decimal returnValue = 0;
            List<DataRow> budgetPeriods =
                dtBudgetPeriod.Select("accountFID = " + accountFID).ToList();
            foreach (DataRow drBudgetPeriod in budgetPeriods)
            {
                if (((DateTime)drBudgetPeriod["periodDate"]).Year < dateFrom.Year ||
                    (((DateTime)drBudgetPeriod["periodDate"]).Year == dateFrom.Year &&
                     ((DateTime)drBudgetPeriod["periodDate"]).Month < dateFrom.Month))
                {
                    continue;
                }
                else if (((DateTime)drBudgetPeriod["periodDate"]).Year > dateUntil.Year ||
                         (((DateTime)drBudgetPeriod["periodDate"]).Year == dateUntil.Year &&
                          ((DateTime)drBudgetPeriod["periodDate"]).Month > dateUntil.Month))
                {
                    continue;
                }

                returnValue += (decimal)drBudgetPeriod["amount"];
            }

            if (((int)drAccount["accountType"] == (int)TzAccountType.Expense) ||
                ((int)drAccount["accountType"] == (int)TzAccountType.Income))
            {
                returnValue = -returnValue;
            }

            return decimal.Round(returnValue, 2);
        }

        /// <summary>
        /// Maps amountN to compareAmountN for every column number. Other names go to the base
        /// class.
        /// </summary>
        protected override string OnGetCompareField(string fieldName)
        {
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                if (fieldName == "amount" + progress)
                {
                    return "compareAmount" + progress;
                }
            }

            return base.OnGetCompareField(fieldName);
        }

        /// <summary>
        /// Adds FID1..FIDN to the columns that the base class removes.
        /// </summary>
        protected override void OnGetColumnsForRemove(List<string> colmns)
        {
            base.OnGetColumnsForRemove(colmns);
            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                colmns.Add("FID" + progress);
            }
        }
    }
}
