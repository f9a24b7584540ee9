/*
 * Builds a chart-of-accounts grid with one decimal "amountN" column per configured grid column.
 * GetCOAGrid loads the chart, the account area, the account lists for the current and previous
 * fiscal years, the fiscal years and the client's grid columns. It fills each amount column with
 * account balances or summed budget periods, records each column in dtGridSchema, and finally
 * computes derived columns row by row. FillCOABalance turns the account tables into the ordered
 * tree table through the COA item manager and AddItem. GetCOAStringBuilder prepares the data set
 * whose ReportFilter row GetCOAGrid updates with corrected dates, so captions can use [dateFromN]
 * and [dateUntilN]. Column names and ReportFilter suffixes both come from a column's 1-based
 * position in dtCOAGridColumns, so that table's row order must stay the same throughout the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using IxtaVik;
using LanviRa;

namespace
JalraRex
{
    internal partial
    class OnAT : TransactionCommon
    {
        #region Methods

        #region 3.2 Tabelle
        #region 3.2.2 Layout

        /// <summary>
        /// Returns the first error from any query or helper and stops there. On success,
        /// dtCOATreeView holds the tree rows from FillCOABalance with every amountN column filled,
        /// and dtGridSchema holds one row per grid column. A coaFID of -1 selects the client's
        /// principal chart, and accAreaFID selects the account area whose settings choose the
        /// caption field.
        /// </summary>
        public static
        TzCommandError GetCOAGrid(TzNetClient TZ_CI,
                                  int coaFID,
                                  int coaViewFID,
                                  int accAreaFID,
                                  ref DataTable dtCOATreeView,
                                  ref DataTable dtGridSchema)
        {
            TzCommandError commandError = TzCommandError.NoError;

            TzDBManager dbMan = new TzDBManager(TZ_CI);
            TzDataTable dtCOA = null;

            dbMan.Table = TzTable.ChartOfAccounts;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzCOAFilter.ClientFID,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            // With coaFID -1 no chart is picked by ID; the client's chart flagged Principal is
            // used instead.
            if (coaFID == -1)
            {
                dbMan.Criteria.Add(TzCOAFilter.Principal,
                                   TzSQLOperator.Equal,
                                   true);
            }
            else
            {
                dbMan.Criteria.Add(TzCOAFilter.ID,
                                   TzSQLOperator.Equal,
                                   coaFID);
            }

            commandError = dbMan.dbSelect(out dtCOA);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            TzDataTable dtAccountArea = null;

            dbMan.Table = TzTable.AccountArea;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzAccountAreaFilter.ID,
                               TzSQLOperator.Equal,
                               accAreaFID);

            commandError = dbMan.dbSelect(out dtAccountArea);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            // This check comes after the account-area query, so a failing account-area query is
            // reported ahead of NoCOADefined.
            if (dtCOA.Rows.Count == 0)
            {
                return TzCommandError.NoCOADefined;
            }

            DataTable dtAccountCurrent = null;

            // Accounts for the current fiscal year: their accountID column feeds every balance
            // query, and their rows receive the per-column amounts in the second pass.
            dbMan.Table = TzTable.TransfrozenAccount;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty |
                           TzAccountFrnFilter.ClientFrnFiscalYear |
                           TzAccountFrnFilter.ClientFrnFiscalYearTransfrozenAccountHMO;
            dbMan.Criteria.Add(TzAccountFrnFilter.ClientFrnFSCTransfrozenAccount,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            dbMan.SetParam(TzFieldParam.ParamFilterTransAccount,
                           TZ_CI.FiscalYearID);

            commandError = dbMan.dbSelect(out dtAccountCurrent);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            DataTable dtAccountPrev = null;

            // Same query for the previous fiscal year; this table gets the amount columns added
            // too, but no values are written to it here before it goes to FillCOABalance.
            dbMan.Table = TzTable.TransfrozenAccount;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty |
                           TzAccountFrnFilter.ClientFrnFiscalYear |
                           TzAccountFrnFilter.ClientFrnFiscalYearTransfrozenAccountHMO;
            dbMan.Criteria.Add(TzAccountFrnFilter.ClientFrnFSCTransfrozenAccount,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            dbMan.SetParam(TzFieldParam.ParamFilterTransAccount,
                           TZ_CI.PreviousFiscalYearID);

            commandError = dbMan.dbSelect(out dtAccountPrev);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            TzDataTable dtFiscalYear = null;

            // All of the client's fiscal years ordered by start date, reduced below to [from,
            // until] pairs for GetCorrectedDates.
            dbMan.Table = TzTable.FiscalYear;
            dbMan.SelFlt = dbMan.SelFlt.Empty |
                           TzFiscalYearFilter.DateFrom |
                           TzFiscalYearFilter.DateUntil;
            dbMan.Criteria.Add(TzFiscalYearFilter.ClientFID,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            dbMan.Order.Add(TzFiscalYearFilter.DateFrom);

            commandError = dbMan.dbSelect(out dtFiscalYear);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            List<DateTime[]> lstFYPeriod = new List<DateTime[]>();

            foreach (TzDataRow drFY in dtFiscalYear)
            {
                lstFYPeriod.Add(new DateTime[] { drFY[TzFiscalYearFilter.DateFrom].DateValue,
                                                 drFY[TzFiscalYearFilter.DateUntil].DateValue });
            }

            DateTime dtClientDateP1 = DateTime.Now;
            DateTime dtClientDateP2 = DateTime.Now;

            // Bounds of the current fiscal year: the default range for current-year budgets and
            // the test for the "Balance" caption.
            commandError = SQLTransaction.GetDates(TZ_CI,
                                                   ref dtClientDateP1,
                                                   ref dtClientDateP2,
                                                   TZ_CI.FiscalYearID);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            DateTime dtPClientDateP1 = DateTime.Now;
            DateTime dtPClientDateP2 = DateTime.Now;

            // Bounds of the previous fiscal year, used for previous-year budgets and the "Prev.
            // Balance" caption.
            commandError = SQLTransaction.GetDates(TZ_CI,
                                                   ref dtPClientDateP1,
                                                   ref dtPClientDateP2,
                                                   TZ_CI.PreviousFiscalYearID);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            TzDataTable dtCOAGridColumns = null;

            // Grid columns ordered by Position; this order fixes each column's amountN name and
            // its ReportFilter suffix.
            dbMan.Table = TzTable.COAGridColumns;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzCOAGridColumnFilter.ClientFID,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            dbMan.Order.Add(TzCOAGridColumnFilter.Position);

            commandError = dbMan.dbSelect(out dtCOAGridColumns);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            // Receives the current fiscal-year bounds; GetCOAStringBuilder calls it again on the
            // same table with the same bounds.
            FillCOAColumnDateByJoker(dtCOAGridColumns, dtClientDateP1, dtClientDateP2);

            // The same account ID list goes into every Account-type balance query, so each balance
            // table covers the same accounts.
            IList arrAccIDs = SQLTransaction.TableColumnToArray(dtAccountCurrent, TzAccountFilter.AccountID);

            List<String> lstColumnNames = new List<String>();
            // Maps each grid column ID to the data fetched for it (a balance table, budget periods
            // or null); Dictionary.Add throws if two grid columns share an ID.
            Dictionary<Int32, DataTable> dcColumnItems = new Dictionary<Int32, DataTable>();
            // Maps Calculated column IDs to their ItemNo text, which the final pass hands to
            // GetAmount.
            Dictionary<Int32, String> dcCalculatedItems = new Dictionary<Int32, String>();

            TzScriptManagerPolish_CoaAmount tzCorScriptManagerCoaAmount = new TzScriptManagerPolish_CoaAmount();

            // One schema row per grid column, holding the amountN name, caption, ItemNo, column ID
            // and type value.
            dtGridSchema = new DataTable("COAGridSchema");
            dtGridSchema.Columns.Add("columnName", typeof(string));
            dtGridSchema.Columns.Add("columnText", typeof(string));
            dtGridSchema.Columns.Add("value", typeof(string));
            dtGridSchema.Columns.Add("columnID", typeof(int));
            dtGridSchema.Columns.Add("columnType", typeof(int));

            TzDSStringBuilder stringBuilder = null;

            // Must run before the column loop, which writes corrected dates into this builder's
            // ReportFilter row and parses captions against it.
            commandError = GetCOAStringBuilder(TZ_CI, dtCOAGridColumns, out stringBuilder);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }
            // Each caption starts as English text and is passed by ref so dbGetStringByID can
            // replace it with the localized string; any lookup error aborts the whole call.
            String strText = "Balance";
            DataTable
            dtLocalString = null;
            commandError = TZ_CI.dbGetStringByID(36203, ref dtLocalString, ref strText);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            String strPrevBalanceText = "Prev. Balance";
            dtLocalString = null;
            commandError = TZ_CI.dbGetStringByID(36204, ref dtLocalString, ref strPrevBalanceText);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            String strColDiff = "Difference";
            dtLocalString = null;
            commandError = TZ_CI.dbGetStringByID(36206, ref dtLocalString, ref strColDiff);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            String strColBudget = "Budget";
            dtLocalString = null;
            commandError = TZ_CI.dbGetStringByID(520091, ref dtLocalString, ref strColBudget);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            String strColPrevBudget = "Prev. Budget";
            dtLocalString = null;
            commandError = TZ_CI.dbGetStringByID(520092, ref dtLocalString, ref strColPrevBudget);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            Int32 intScenarioIDCurrFY = -1;

            TzDataTable dtBudget = null;

            // Budgets of the current fiscal year, sorted by scenario in descending order. The ID
            // of the first row becomes the default for Budget columns without a scenario, and
            // stays -1 when the year has no budget.
            dbMan.Table = TzTable.Budget;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzBudgetFilter.ID;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty | TzBudgetFrnFilter.BudgetScenario;
            dbMan.Criteria.Add(TzBudgetFilter.FiscalYearFID,
                               TzSQLOperator.Equal,
                               TZ_CI.FiscalYearID);
            dbMan.Order.Add(TzBudgetFrnFilter.BudgetScenario,
                            SortOrder.Descending);

            commandError = dbMan.dbSelect(out dtBudget);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            if (dtBudget.Rows.Count > 0)
            {
                intScenarioIDCurrFY = dtBudget.Rows[0].ID;
            }

            Int32 intScenarioIDPrevFY = -1;

            TzDataTable dtPrevBudget = null;

            // Same lookup for the previous fiscal year, used by Budget columns flagged
            // PrevYearBudget.
            dbMan.Table = TzTable.Budget;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzBudgetFilter.ID;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty | TzBudgetFrnFilter.BudgetScenario;
            dbMan.Criteria.Add(TzBudgetFilter.FiscalYearFID,
                               TzSQLOperator.Equal,
                               TZ_CI.PreviousFiscalYearID);
            dbMan.Order.Add(TzBudgetFrnFilter.BudgetScenario,
                            SortOrder.Descending);


            commandError = dbMan.dbSelect(out dtPrevBudget);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            if (dtPrevBudget.Rows.Count > 0)
            {
                intScenarioIDPrevFY = dtPrevBudget.Rows[0].ID;
            }

            // First pass, for each grid column: add the amount column, build the schema row,
            // correct the dates and fetch the raw data. The amounts are assigned to accounts only
            // in the second pass.
            foreach (TzDataRow drGridColumn in dtCOAGridColumns.Rows)
            {
                String strColumnName = GetColumnName(dtCOAGridColumns, drGridColumn);

                lstColumnNames.Add(strColumnName);
                // Both account tables get the column because the same column list is passed with
                // both to FillCOABalance.
                dtAccountCurrent.Columns.Add(strColumnName, typeof(decimal));
                dtAccountPrev.Columns.Add(strColumnName, typeof(decimal));

                DataRow drColumn = dtGridSchema.NewRow();
                dtGridSchema.Rows.Add(drColumn);

                drColumn["columnName"] = strColumnName;

                // Without an account-area row, columnText stays DBNull, whose ToString() is empty,
                // so the Name fallback below applies.
                if (dtAccountArea.Rows.Count > 0)
                {
                    // UsePrintColumnText on the account area chooses PrintText over Text; either
                    // may hold placeholders that ParseLocalizedText resolves.
                    if (dtAccountArea.Rows[0][TzAccountAreaFilter.UsePrintColumnText].BooleanValue)
                    {
                        drColumn["columnText"] = stringBuilder.ParseLocalizedText(drGridColumn[TzCOAGridColumnFilter.PrintText].StringTrimValue);
                    }
                    else
                    {
                        drColumn["columnText"] = stringBuilder.ParseLocalizedText(drGridColumn[TzCOAGridColumnFilter.Text].StringTrimValue);
                    }
                }
                // An empty chosen text falls back to the column's Name.
                if (drColumn["columnText"].ToString().Trim() == String.Empty)
                {
                    drColumn["columnText"] = drGridColumn[TzCOAGridColumnFilter.Name].StringTrimValue;
                }
                drColumn["columnID"] = drGridColumn.ID;
                drColumn["value"] = drGridColumn[TzCOAGridColumnFilter.ItemNo].StringTrimValue;
                drColumn["columnType"] = drGridColumn[TzCOAGridColumnFilter.COAGridColTypeFID].IntValue;

                DateTime dtClientDateFrom;
                DateTime dtClientDateTill;

                // The column's dates are corrected against the fiscal-year list. The result is
                // written back to the column row and to the ReportFilter dateFromN/dateUntilN
                // cells, so captions that use those placeholders show the corrected range.
                TzUtils.GetCorrectedDates(lstFYPeriod,
                                          drGridColumn[TzCOAGridColumnFilter.DateFrom].DateValue,
                                          drGridColumn[TzCOAGridColumnFilter.DateUntil].DateValue,
                                          out dtClientDateFrom,
                                          out dtClientDateTill);


                drGridColumn[TzCOAGridColumnFilter.DateFrom].Value = dtClientDateFrom;
                drGridColumn[TzCOAGridColumnFilter.DateUntil].Value = dtClientDateTill;
                // N is the column's 1-based position; for example, the third grid column writes
                // dateFrom3 and dateUntil3, matching the names GetCOAStringBuilder created.
                stringBuilder.DS.Tables["ReportFilter"].Rows[0]["dateFrom" + (dtCOAGridColumns.Rows.IndexOf(drGridColumn) + 1)] = dtClientDateFrom;
                stringBuilder.DS.Tables["ReportFilter"].Rows[0]["dateUntil" + (dtCOAGridColumns.Rows.IndexOf(drGridColumn) + 1)] = dtClientDateTill;

                DataTable dt = null;
                TzAmountReportColumnType amountReportColumnType = (TzAmountReportColumnType)drGridColumn[TzCOAGridColumnFilter.COAGridColTypeFID].IntValue;

                switch (amountReportColumnType)
                {
                    case TzAmountReportColumnType.Account:
                        // One balance table per Account column, covering all accounts over the
                        // corrected range; the second pass reads balance or balanceCF from it.
                        commandError = TzReportCalculator.GetAccountsBalance(TZ_CI,
                                                                             true,
                                                                             arrAccIDs,
                                                                             dtClientDateFrom,
                                                                             dtClientDateTill,
                                                                             ref dt);
                        if (commandError != TzCommandError.NoError)
                        {
                            return commandError;
                        }
                        // Reached only when both the chosen text and the Name were empty.
                        if (drColumn["columnText"].ToString().Trim() == String.Empty)
                        {
                            // A range equal to the current fiscal year is captioned with the
                            // Balance text.
                            if ((dtClientDateFrom == dtClientDateP1) &&
                                (dtClientDateTill == dtClientDateP2))
                            {
                                drColumn["columnText"] = strText;
                            }
                            else if (((dtClientDateFrom == dtPClientDateP1) &&
                                      (dtClientDateTill == dtPClientDateP2)) ||
                                     ((dtClientDateFrom < dtPClientDateP1) &&
                                      (dtClientDateTill < dtPClientDateP2) &&
                                      (TZ_CI.FiscalYearID == TZ_CI.PreviousFiscalYearID)))
                            {
                                drColumn["columnText"] = strPrevBalanceText;
                            }
                            else
                            {
                                // Otherwise the caption is the range itself, built from this
                                // column's placeholders; for example, the second column parses
                                // "[dateFrom2] - [dateUntil2]".
                                drColumn["columnText"] = stringBuilder.ParseLocalizedText(String.Format("[dateFrom{0}] - [dateUntil{0}]", dtCOAGridColumns.Rows.IndexOf(drGridColumn) + 1));
                            }
                        }
                        break;
                    case TzAmountReportColumnType.Budget:
                        // An explicit scenario uses the column's corrected dates. A value of -1
                        // takes the current or previous year's default scenario and that whole
                        // year's range, chosen by PrevYearBudget.
                        Int32 intScenarioID = drGridColumn[TzCOAGridColumnFilter.BudgetScenarioFID].IntValue;
                        DateTime dtScenarioDateFrom = dtClientDateFrom;
                        DateTime dtScenarioDateUntil = dtClientDateTill;

                        if (intScenarioID == -1)
                        {
                            if (!drGridColumn[TzCOAGridColumnFilter.PrevYearBudget].BooleanValue)
                            {
                                intScenarioID = intScenarioIDCurrFY;
                                dtScenarioDateFrom = dtClientDateP1;
                                dtScenarioDateUntil = dtClientDateP2;
                                if (drColumn["columnText"].ToString().Trim() == String.Empty)
                                {
                                    drColumn["columnText"] = strColBudget;
                                }
                            }
                            else
                            {
                                intScenarioID = intScenarioIDPrevFY;
                                dtScenarioDateFrom = dtPClientDateP1;
                                dtScenarioDateUntil = dtPClientDateP2;
                                if (drColumn["columnText"].ToString().Trim() == String.Empty)
                                {
                                    drColumn["columnText"] = strColPrevBudget;
                                }
                            }
                        }

                        // Selects the scenario's budget periods whose DateFrom falls in the range,
                        // inclusive at both ends; period end dates are not compared. If the
                        // default scenario stayed -1, the query runs with -1.
                        dbMan.Table = TzTable.BudgetPeriod;
                        dbMan.SelFlt = dbMan.SelFlt.All;
                        dbMan.Criteria.Add(TzBudgetPeriodFilter.BudgetScenarioFID,
                                           TzSQLOperator.Equal,
                                           intScenarioID);
                        dbMan.Criteria.Add(TzBudgetPeriodFilter.DateFrom,
                                           TzSQLOperator.GreaterThanOrEqual,
                                           dtScenarioDateFrom);
                        dbMan.Criteria.Add(TzBudgetPeriodFilter.DateFrom,
                                           TzSQLOperator.LessThanOrEqual,
                                           dtScenarioDateUntil);

                        commandError = dbMan.dbSelect(out dt);
                        if (commandError != TzCommandError.NoError)
                        {
                            return commandError;
                        }
                        break;
                    case TzAmountReportColumnType.Calculated:
                        if (drColumn["columnText"].ToString().Trim() == String.Empty)
                        {
                            drColumn["columnText"] = strColDiff;
                        }
                        // Keeps the ItemNo text for the final pass; Calculated columns fetch no
                        // data, so dt is null.
                        dcCalculatedItems.Add(drGridColumn.ID, drGridColumn[TzCOAGridColumnFilter.ItemNo].StringTrimValue);

                        dt = null;
                        break;
                    // Other column types store null, and their account cells stay 0 in the second
                    // pass.
                    default:
                        dt = null;
                        break;
                }

                // Every grid column gets an entry, so the second pass can index dcColumnItems by
                // ID without a missing key.
                dcColumnItems.Add(drGridColumn.ID, dt);
            }

            // Second pass: fills dtAccountCurrent cell by cell. Each cell starts at 0, so
            // Calculated and unknown types remain 0 here.
            foreach (TzDataRow drGridColumn in dtCOAGridColumns.Rows)
            {
                String strColumName = GetColumnName(dtCOAGridColumns, drGridColumn);

                foreach (DataRow drAccount in dtAccountCurrent.Rows)
                {
                    drAccount[strColumName] = 0;

                    DataTable dtColumn = dcColumnItems[drGridColumn.ID];
                    // The accountID cell is cast directly to Int32, so it must not be null.
                    Int32 intAccountID = (Int32)drAccount["accountID"];

                    switch (drGridColumn[TzCOAGridColumnFilter.COAGridColTypeFID].IntValue)
                    {
                        case (Int32)TzAmountReportColumnType.Account:
                            if (dtColumn != null)
                            {
                                if (drGridColumn[TzCOAGridColumnFilter.BalCarriedFwd].BooleanValue)
                                {
                                    // Indexing [0] relies on the balance table having a row for
                                    // each account in arrAccIDs. BalCarriedFwd selects balanceCF
                                    // instead of balance.
                                    drAccount[strColumName] = dtColumn.Select(String.Format("accountID = {0}", intAccountID))[0]["balanceCF"];
                                }
                                else
                                {
                                    drAccount[strColumName] = dtColumn.Select(String.Format("accountID = {0}", intAccountID))[0]["balance"];
                                }
                            }
                            break;
                        case (Int32)TzAmountReportColumnType.Budget:
                            if (dtColumn != null)
                            {
                                // Sums the account's budget periods in range; for example, periods
                                // of 100, 200 and 50 give 350, and no matching period leaves 0.
                                foreach (DataRow drBudgetPeriod in dtColumn.Select(String.Format("accountFID = {0}", intAccountID)))
                                {
                                    drAccount[strColumName] = (decimal)drAccount[strColumName] + (decimal)drBudgetPeriod["amount"];
                                }
                            }
                            break;
                    }
                }
            }

            // Builds the tree table from the chart and the account tables, with the plain-amount
            // and no-mirror options both false.
            commandError = FillCOABalance(TZ_CI,
                                          false,
                                          false,
                                          coaViewFID,
                                          accAreaFID,
                                          dtCOA,
                                          dtAccountCurrent,
                                          dtAccountPrev,
                                          lstColumnNames,
                                          ref dtCOATreeView);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            // Final pass over tree rows: columns with type value 4 are computed per row, and the
            // other columns feed a running difference.
            foreach (DataRow drCOA in dtCOATreeView.Rows)
            {
                // decBalanceSum holds the first non-type-4 value after the last reset minus each
                // later one; null means nothing has been collected yet.
                Decimal? decBalanceSum = null;
                foreach (TzDataRow drGridColumn in dtCOAGridColumns.Rows)
                {
                    String strColumnName = GetColumnName(dtCOAGridColumns, drGridColumn);

                    if (drGridColumn[TzCOAGridColumnFilter.COAGridColTypeFID].IntValue == 4)
                    {
                        drCOA[strColumnName] = 0;

                        if (drGridColumn[TzCOAGridColumnFilter.ItemNo].StringTrimValue != String.Empty)
                        {
                            String strError;

                            // Evaluates the ItemNo text stored for this column ID against the row;
                            // a non-empty error string gives 0 instead. This branch leaves
                            // decBalanceSum unchanged.
                            Decimal decValue = tzCorScriptManagerCoaAmount.GetAmount(drCOA, dcCalculatedItems[drGridColumn.ID], out strError);

                            if (strError == String.Empty)
                            {
                                drCOA[strColumnName] = decValue;
                            }
                            else
                            {
                                drCOA[strColumnName] = 0;
                            }
                        }
                        else
                        {
                            if (drGridColumn[TzCOAGridColumnFilter.ItemNo].StringTrimValue == String.Empty)
                            {
                                // With an empty ItemNo, the cell gets the running difference. For
                                // example, amount1 = 500 and amount2 = 200 before it give 300;
                                // with no earlier value it gets 0. The sum is then reset, so the
                                // next group starts fresh.
                                drCOA[strColumnName] = decBalanceSum != null ? decBalanceSum.Value : 0m;
                            }
                            decBalanceSum = null;
                        }
                    }
                    else
                    {
                        if (decBalanceSum == null)
                        {
                            // Null cells count as 0 both for the first value and for each
                            // subtraction.
                            decBalanceSum = drCOA.IsNull(strColumnName) ? 0m : (Decimal)drCOA[strColumnName];
                        }
                        else
                        {
                            decBalanceSum -= drCOA.IsNull(strColumnName) ? 0m : (Decimal)drCOA[strColumnName];
                        }
                    }
                }
            }
            return TzCommandError.NoError;
        }

        #endregion
        #endregion

        /// <summary>
        /// Builds the COA item hierarchy, loads the chart's tree rows, sorts them into tree order
        /// and writes amounts and view state into them through AddItem. Only dtCOA's first row is
        /// used. setPlainAmount goes to AddItem and withoutMirrors goes to COAItemManager.
        /// </summary>
        internal static
        TzCommandError FillCOABalance(TzNetClient TZ_CI,
                                      Boolean setPlainAmount,
                                      Boolean withoutMirrors,
                                      Int32 coaViewFID,
                                      Int32 accAreaFID,
                                      TzDataTable dtCOA,
                                      DataTable dtAccount,
                                      DataTable dtPrevAccount,
                                      List<String> columns,
                                      ref DataTable dtCOATreeView)
        {
            TzNetClient.COAItemManager coaItemManager = new TzNetClient.COAItemManager(TZ_CI, columns.ToArray(), withoutMirrors);
            // BuildCOA works from the first chart row together with the current and previous
            // account tables; its error aborts before any tree query.
            TzCommandError commandError = coaItemManager.BuildCOA(dtCOA.Rows[0], dtAccount, dtPrevAccount);

            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            TzDBManager dbMan = new TzDBManager(TZ_CI);

            dbMan.Table = TzTable.COATreeView;
            dbMan.SelFlt = dbMan.SelFlt.All;
            // These joins add account, parent-account code and balance-account class data to each
            // tree row.
            dbMan.FrnFlt = dbMan.FrnFlt.Empty |
                           TzCOATreeViewFrnFilter.Account |
                           TzCOATreeViewFrnFilter.AccountParentBalanceAccount |
                           TzCOATreeViewFrnFilter.Accountparentaccount1 |
                           TzCOATreeViewFrnFilter.AccountCodeParentAccount1 |
                           TzCOATreeViewFrnFilter.Accountparentaccount2 |
                           TzCOATreeViewFrnFilter.AccountCodeParentAccount2 |
                           TzCOATreeViewFrnFilter.BalanceAccountClass;

            dbMan.Criteria.Add(TzCOATreeViewFilter.ChartOfAccountsFID,
                               TzSQLOperator.Equal,
                               dtCOA.Rows[0].ID);
            // accAreaFID -1 loads every area; ordering by area and then Position keeps each area's
            // nodes together.
            if (accAreaFID != -1)
            {
                dbMan.Criteria.Add(TzCOATreeViewFilter.AccountArea,
                                   TzSQLOperator.Equal,
                                   accAreaFID);
            }
            dbMan.Order.Add(TzCOATreeViewFilter.AccountArea);
            dbMan.Order.Add(TzCOATreeViewFilter.Position);

            commandError = dbMan.dbSelect(out dtCOATreeView);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            Boolean blnIncompleteTree;
            // The ref parameter is reassigned twice: first to the raw query result, then to the
            // plain table exported from the sorted result.
            TzDataTable dtView = CoaTreeBuilder.Sort(dtCOATreeView, null, out blnIncompleteTree);

            dtCOATreeView = dtView.Export();

            DataTable dtCOAViewState = null;

            // View-state rows for this view, chart and area, handed to AddItem; accAreaFID is used
            // as given, even when -1.
            dbMan.Table = TzTable.COATreeViewState;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzCOATreeViewStateFilter.ChartOfAccountsViewFID,
                               TzSQLOperator.Equal,
                               coaViewFID);
            dbMan.Criteria.Add(TzCOATreeViewStateFrnFilter.ChartOfAccountsFrn,
                               TzSQLOperator.Equal,
                               dtCOA.Rows[0].ID);
            dbMan.Criteria.Add(TzCOATreeViewStateFrnFilter.AccountAreaFrn,
                               TzSQLOperator.Equal,
                               accAreaFID);

            commandError = dbMan.dbSelect(out dtCOAViewState);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            #region Spalten hinzufügen

            // balance may already be present; prevBalance, accessed and state are added without a
            // check, and DataColumnCollection.Add throws if one of them exists.
            if (!dtCOATreeView.Columns.Contains("balance"))
            {
                dtCOATreeView.Columns.Add("balance",
                                          typeof(decimal));
            }
            dtCOATreeView.Columns.Add("prevBalance",
                                      typeof(decimal));

            dtCOATreeView.Columns.Add("accessed",
                                      typeof(bool));
            dtCOATreeView.Columns.Add("state",
                                      typeof(bool));

            // Starts empty and is passed to every AddItem call below.
            Dictionary<Int32, Int32> dcBalancedAccounts = new Dictionary<Int32, Int32>();

            foreach (String strColumnName in columns)
            {
                if (!dtCOATreeView.Columns.Contains(strColumnName))
                {
                    dtCOATreeView.Columns.Add(strColumnName,
                                              typeof(decimal));
                }
            }

            #endregion

            // Defaults before AddItem runs: zero balances, accessed false and state true.
            foreach (DataRow drOut in dtCOATreeView.Rows)
            {
                drOut["balance"] = 0;
                drOut["prevBalance"] = 0;
                drOut["accessed"] = false;
                drOut["state"] = true;
            }

            // Top-level items go first; rows that are still not accessed afterwards are handled by
            // the next loop.
            foreach (TzNetClient.COAItem item in coaItemManager.TopLevelItems)
            {
                AddItem(item, dtCOATreeView, dtCOAViewState, dcBalancedAccounts, columns, setPlainAmount);
            }

            // Each row still not accessed whose COAType is ExternalParent becomes the manager's
            // root item and is passed to AddItem; an error from SetRootItem aborts.
            foreach (DataRow dr in dtCOATreeView.Rows)
            {
                if (!(Boolean)dr["accessed"])
                {
                    TzDataRow drCOAOut = new TzDataRow(dr);
                    if (drCOAOut[TzCOATreeViewFilter.COAType].IntValue == (Int32)TzCOAType.ExternalParent)
                    {
                        commandError = coaItemManager.SetRootItem(drCOAOut.ID);

                        if (commandError != TzCommandError.NoError)
                        {
                            return commandError;
                        }

                        AddItem(coaItemManager.RootItem, dtCOATreeView, dtCOAViewState, dcBalancedAccounts, columns, setPlainAmount);
                    }
                }
            }
            // noAccBalance stays true only for users without View access to ShowAccountAmounts.
            // The column must already be in the tree table, since it is not added above, and a
            // null cell would fail the cast.
            foreach (DataRow drOut in dtCOATreeView.Rows)
            {
                drOut["noAccBalance"] = (Boolean)drOut["noAccBalance"] && !TZ_CI.Access(TzAccessArea.ShowAccountAmounts, TzAccessMethod.View);
            }
            return TzCommandError.NoError;
        }

        #region private methods

        /// <summary>
        /// Creates the string builder whose DataSet holds the client row as CurrentClient and a
        /// one-row ReportFilter table. ReportFilter has dateFromN, dateUntilN and columnNameN for
        /// each grid column; GetCOAGrid later overwrites the date cells with corrected dates.
        /// </summary>
        private static
        TzCommandError GetCOAStringBuilder(TzNetClient TZ_CI,
                                           TzDataTable dtCOAGridColumns,
                                           out TzDSStringBuilder stringBuilder)
        {
            TzCommandError commandError = TzCommandError.NoError;

            stringBuilder = new TzCOAAmountDSStringBuilder();

            DateTime dtClientDateP1 = DateTime.Now;
            DateTime dtClientDateP2 = DateTime.Now;

            commandError = SQLTransaction.GetDates(TZ_CI, ref dtClientDateP1, ref dtClientDateP2, TZ_CI.FiscalYearID);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            DateTime dtPClientDateP1 = DateTime.Now;
            DateTime dtPClientDateP2 = DateTime.Now;

            commandError = SQLTransaction.GetDates(TZ_CI, ref dtPClientDateP1, ref dtPClientDateP2, TZ_CI.PreviousFiscalYearID);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            DataTable currentClient = null;
            TzDBManager dbMan = new TzDBManager(TZ_CI);
            dbMan.Table = TzTable.Client;
            dbMan.SelFlt = dbMan.SelFlt.All;
            // XOR removes the country, currency and tax joins from the full join set, and the
            // language parameter selects the localized texts.
            dbMan.FrnFlt = dbMan.FrnFlt.All ^ TzClientFrnFilter.Country ^ TzClientFrnFilter.Country1 ^ TzClientFrnFilter.Currency
                                            ^ TzClientFrnFilter.Currency1 ^ TzClientFrnFilter.TaxCalculation ^ TzClientFrnFilter.TaxRate;
            dbMan.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbMan.SetParam(TzFieldParam.ParamFilterLngText, TZ_CI.LocLanguageID);

            commandError = dbMan.dbSelect(out currentClient);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }
            // The DataSet tables are named CurrentClient and ReportFilter; GetCOAGrid finds
            // ReportFilter by that name.
            currentClient.TableName = "CurrentClient";

            DataTable reportFilter = new DataTable("ReportFilter");
            // ReportFilter has exactly one row, and every value lives in Rows[0].
            reportFilter.Rows.Add(reportFilter.NewRow());

            // Runs before the column dates are read, so ReportFilter gets the dates as this call
            // leaves them.
            FillCOAColumnDateByJoker(dtCOAGridColumns, dtClientDateP1, dtClientDateP2);

            foreach (TzDataRow drGridColumn in dtCOAGridColumns.Rows)
            {
                // 1-based position: the first grid column yields dateFrom1, dateUntil1 and
                // columnName1, matching GetColumnName's amount1.
                Int32 intCurrentColumn = dtCOAGridColumns.Rows.IndexOf(drGridColumn) + 1;
                reportFilter.Columns.Add("dateFrom" + intCurrentColumn, typeof(DateTime));
                reportFilter.Rows[0]["dateFrom" + intCurrentColumn] = drGridColumn[TzCOAGridColumnFilter.DateFrom].DateValue;
                reportFilter.Columns.Add("dateUntil" + intCurrentColumn, typeof(DateTime));
                reportFilter.Rows[0]["dateUntil" + intCurrentColumn] = drGridColumn[TzCOAGridColumnFilter.DateUntil].DateValue;

                reportFilter.Columns.Add("columnName" + intCurrentColumn, typeof(string));
                reportFilter.Rows[0]["columnName" + intCurrentColumn] = drGridColumn[TzCOAGridColumnFilter.Name].StringTrimValue;
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(currentClient);
            ds.Tables.Add(reportFilter);
            stringBuilder.DS = ds;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Builds an amount column name from the row's 1-based position; for example, the third row
        /// gives "amount3". Reordering the rows would change the names, so all passes rely on the
        /// same order.
        /// </summary>
        private static
        String GetColumnName(TzDataTable dtAllColumns, TzDataRow drCurrentColumn)
        {
            return "amount" + (dtAllColumns.Rows.IndexOf(drCurrentColumn) + 1).ToString();
        }
        #endregion
        #endregion
    }
}
