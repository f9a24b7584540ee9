/*
 * Evaluates a stored tree of script lines against monthly account balances for a current and a
 * previous period, and the financial ratio report binds this to one tree type. CreateFilter fills
 * the period dates and marks the tree as not chosen. GetFilter picks the lowest-positioned tree of
 * the derived report's type and supplies fiscal-year names and lookup tables. GetDataMember reads
 * FilterRow, loads the chosen tree and runs each script line for both periods. It adds every
 * line's results into the nearest preceding group row.
 */
using System;
using System.Data;

using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Základní report pro Finanční výkazy.
    /// </summary>
    internal abstract class TzFRBaseReport : TzOtherBaseReport
    {
        /// <summary>
        /// Typ reportu
        /// </summary>
        protected abstract TzFRTreeType FRTreeType
        {
            // Derived reports choose which tree type GetFilter offers and falls back to.
            get;
        }

        /// <summary>
        /// Vytvoří tabulku filtru reportu pro výchozí hodnoty.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.CreateFilter(TZ_CI);

            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("frTreeFID", typeof(int));
            m_reportFilter.Columns.Add("fiscalYearName", typeof(string));
            m_reportFilter.Columns.Add("prevFiscalYearName", typeof(string));

            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            DateTime prevDateFrom = DateTime.Now;
            DateTime prevDateUntil = DateTime.Now;

            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil, TZ_CI.FiscalYearID);

            if (error != TzCommandError.NoError)
                return error;

            error = SQLTransaction.GetDates(TZ_CI, ref prevDateFrom, ref prevDateUntil, TZ_CI.PreviousFiscalYearID);

            if (error != TzCommandError.NoError)
                return error;

            FilterRow["dateFrom"] = dateFrom;
            FilterRow["dateUntil"] = dateUntil;
            FilterRow["prevDateFrom"] = prevDateFrom;
            FilterRow["prevDateUntil"] = prevDateUntil;
            // -1 stands for no tree chosen; GetFilter replaces it with the first tree in position
            // order when one exists.
            FilterRow["frTreeFID"] = -1;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Získání filtru.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <param name="dtFilter">Tabulka filtru</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError error = base.GetFilter(TZ_CI, dtFilter);

            if (error != TzCommandError.NoError)
                return error;

            TzDBManager dbm = new TzDBManager(TZ_CI);
            DataTable prevFiscalYears = null;
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.Code | TzFiscalYearFilter.Name | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil;
            dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.PreviousFiscalYearID);
            error = dbm.dbSelect(out prevFiscalYears);

            if (error != TzCommandError.NoError)
                return error;

            prevFiscalYears.TableName = "PreviousFY";

            DataTable dataViewRes = null;
            dbm.Table = TzTable.FRTree;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzFRTreeFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Trees come sorted by Position, so the default is the one with the lowest position.
            dbm.Criteria.Add(TzFRTreeFilter.TreeType, TzSQLOperator.Equal, (int)FRTreeType);
            dbm.Order.Add(TzFRTreeFilter.Position);
            error = dbm.dbSelect(out dataViewRes);

            if (error != TzCommandError.NoError)
                return error;

            // A tree already chosen is kept; only the -1 default is replaced, and with no trees of
            // this type it stays -1.
            if ((int)FilterRow["frTreeFID"] == -1 && dataViewRes.Rows.Count > 0)
                FilterRow["frTreeFID"] = dataViewRes.Rows[0]["ID"];

            dbm.Reset();
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil | TzFiscalYearFilter.Name;
            dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            DataTable adTable = null;
            error = dbm.dbSelect(out adTable);

            if (error != TzCommandError.NoError)
                return error;

            // Without a row for the current fiscal year, fiscalYearName stays unset.
            if (adTable.Rows.Count > 0)
            {
                FilterRow["fiscalYearName"] = adTable.Rows[0]["name"];
            }

            // The previous year name is filled only when the client reports that a previous year
            // exists, even if PreviousFiscalYearID matches a row.
            if (prevFiscalYears.Rows.Count > 0 && TZ_CI.IsPrevFYExists)
            {
                FilterRow["prevFiscalYearName"] = prevFiscalYears.Rows[0]["name"];
            }

            TzReportBase.AddOutReportFilterTable(TZ_CI, prevFiscalYears);
            TzReportBase.AddOutReportFilterTable(TZ_CI, dataViewRes);

            return error;
        }

        /// <summary>
        /// Získání hodnot pro Data Member reportu.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError error = base.GetDataMember(TZ_CI);

            if (error != TzCommandError.NoError)
                return error;

            // Loads the tree view rows of the chosen tree, with the columns set by
            // OnDBManagerSelectFilter.
            TzDBManager dbm = new TzDBManager(TZ_CI);
            TzDataTable dtQuery = null;
            dbm.Table = TzTable.FRTreeView;
            OnDBManagerSelectFilter(dbm);
            dbm.Criteria.Add(TzFRTreeViewFilter.FRTreeFID, TzSQLOperator.Equal, (int)FilterRow["frTreeFID"]);
            error = dbm.dbSelect(out dtQuery);

            if (error != TzCommandError.NoError)
                return error;

            //Abstrahovani
            dtQuery = new TzDBTree(new TzFRTreeViewDataRow()).BuildFixed(dtQuery);

            //Vytvoreni tabulky vystupu
            DataTable dataMember = dtQuery.Export();
            // These columns hold the previous-period value, the script error state for each period
            // and the ID of the group a line belongs to; result already comes from the exported
            // tree.
            dataMember.Columns.Add("prevResult", typeof(decimal));
            dataMember.Columns.Add("errorString", typeof(string));
            dataMember.Columns.Add("withError", typeof(bool));
            dataMember.Columns.Add("prevErrorString", typeof(string));
            dataMember.Columns.Add("prevWithError", typeof(bool));
            dataMember.Columns.Add("groupIdentity", typeof(int));

            DateTime dateFrom = (DateTime)FilterRow["dateFrom"];
            DateTime dateUntil = (DateTime)FilterRow["dateUntil"];
            DateTime prevDateFrom = (DateTime)FilterRow["prevDateFrom"];
            DateTime prevDateUntil = (DateTime)FilterRow["prevDateUntil"];

            DataTable mab = null;

            // Current-period monthly balances reach the scripts through MethodsProvider_FCR.
            error = TZ_CI.GetMonthlyAccountBalances(TZ_CI.ClientID, dateFrom, dateUntil, out mab);

            if (error != TzCommandError.NoError)
                return error;

            TzScriptManagerPolish scriptManager = new TzScriptManagerPolish();
            scriptManager.MethodsProvider = new MethodsProvider_FCR(mab);
            DataTable mabBefore = null;

            // When the current and previous fiscal year IDs are equal, no second query runs and
            // the previous-period manager reuses the current balances, so prevResult is computed
            // from the same data as result.
            if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
            {
                error = TZ_CI.GetMonthlyAccountBalances(TZ_CI.ClientID, prevDateFrom, prevDateUntil, out mabBefore);

                if (error != TzCommandError.NoError)
                    return error;
            }

            TzScriptManagerPolish scriptManagerBefore = new TzScriptManagerPolish();

            if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
                scriptManagerBefore.MethodsProvider = new MethodsProvider_FCR(mabBefore);
            else
                scriptManagerBefore.MethodsProvider = new MethodsProvider_FCR(mab);

            DataRow groupRow = null;

            // Rows are handled in the order BuildFixed produced: a non-script row starts a group
            // and each following script row adds into it until the next group row, so a group
            // followed by lines of 5 and 7 shows 12. Script rows before any group row keep an
            // empty groupIdentity and add to nothing.
            foreach (DataRow dr in dataMember.Rows)
            {
                dr["errorString"] = string.Empty;
                dr["withError"] = false;
                dr["prevErrorString"] = string.Empty;
                dr["prevWithError"] = false;
                dr["result"] = 0;
                dr["prevResult"] = 0;

                var result = null as object;
                var prevResult = null as object;
                TzDataRow drView = new TzDataRow(dr);

                // DataViewType 1 marks a script line; any other value makes the row a group
                // header.
                if (drView[TzFRTreeViewFilter.DataViewType].IntValue == 1)
                {
                    string strError = string.Empty;
                    // Convert is tried first; an error there is recorded and Execute is skipped,
                    // so result stays 0 for that period.
                    result = scriptManager.Convert(drView[TzFRTreeViewFrnFilter.Script].StringTrimValue, out strError);

                    if (strError != string.Empty)
                    {
                        dr["errorString"] = strError;
                        dr["withError"] = true;
                    }
                    else
                    {
                        // An Execute error is recorded, but any returned value is still stored,
                        // with null becoming 0.
                        result = scriptManager.Execute(drView[TzFRTreeViewFrnFilter.Script].StringTrimValue, out strError);

                        if (strError != string.Empty)
                        {
                            dr["errorString"] = strError;
                            dr["withError"] = true;
                        }

                        dr["result"] = result == null ? 0m : Convert.ToDecimal(result);
                    }

                    string strError2 = string.Empty;
                    // The previous period repeats the same steps with its own manager and error
                    // columns.
                    result = scriptManagerBefore.Convert(drView[TzFRTreeViewFrnFilter.Script].StringTrimValue, out strError2);

                    if (strError2 != string.Empty)
                    {
                        dr["prevErrorString"] = strError2;
                        dr["prevWithError"] = true;
                    }
                    else
                    {
                        prevResult = scriptManagerBefore.Execute(drView[TzFRTreeViewFrnFilter.Script].StringTrimValue, out strError2);

                        if (strError2 != string.Empty)
                        {
                            dr["prevErrorString"] = strError2;
                            dr["prevWithError"] = true;
                        }

                        dr["prevResult"] = prevResult == null ? 0m : Convert.ToDecimal(prevResult);
                    }

                    // The line's results, including 0 from a failed script, are added into the
                    // current group row.
                    if (groupRow != null)
                    {
                        dr["groupIdentity"] = groupRow["frTreeviewID"];
                        groupRow["result"] = (decimal)groupRow["result"] + (decimal)dr["result"];
                        groupRow["prevResult"] = (decimal)groupRow["prevResult"] + (decimal)dr["prevResult"];
                    }
                }
                else
                {
                    // A group row's own values restart at 0, so it ends up as the sum of its
                    // lines.
                    groupRow = dr;
                    groupRow["groupIdentity"] = groupRow["frTreeviewID"];
                    groupRow["prevResult"] = 0;
                    groupRow["result"] = 0;
                }
            }

            m_dataMember = dataMember;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Selects all own and foreign columns of the tree view; a derived report can override this
        /// to select fewer.
        /// </summary>
        internal virtual void OnDBManagerSelectFilter(TzDBManager dbm)
        {
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.All;
        }
    }

    /// <summary>
    /// Report Finanční poměry
    /// </summary>
    internal class TzFinancialRatioReport : TzFRBaseReport
    {
        /// <summary>
        /// Makes the filter and data member use financial ratio trees.
        /// </summary>
        protected override TzFRTreeType FRTreeType
        {
            get { return TzFRTreeType.FinancialRatio; }
        }

        internal override TzReportType Type
        {
            get { return TzReportType.FinancialRatio; }
        }
    }
}
