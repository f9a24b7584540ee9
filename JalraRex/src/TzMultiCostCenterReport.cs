/*
 * Adds per-column cost-centre ranges and name fields to the multi-amount filter. CreateFilter lays
 * five empty string fields per column on top of the base fields. GetFilter first lets the base
 * class turn jokers into dates and fiscal years, then loads the client's cost centres and budgets.
 * It copies the names it finds into the filter row, so columns can be labelled. A lookup that
 * finds nothing leaves the field as it was.
 */
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Cost-centre variant. Each column has a code range (columnFrom/columnTo) and the display
    /// names of both ends; a budget column also has its budget's name (columnName).
    /// </summary>
    internal class TzMultiCostCenterReport : TzMultiAmountReport
    {
        internal override TzReportType Type => TzReportType.CostCenterMulti;

        /// <summary>
        /// The base call must succeed first, because it creates row 0 that the loop below writes
        /// into; any base error is returned unchanged.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError returnValue = base.CreateFilter(TZ_CI);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnFrom" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnFrom" + progress] = string.Empty;
                this.m_reportFilter.Columns.Add("columnTo" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnTo" + progress] = string.Empty;
                this.m_reportFilter.Columns.Add("columnNameFrom" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnNameFrom" + progress] = string.Empty;
                this.m_reportFilter.Columns.Add("columnNameTo" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnNameTo" + progress] = string.Empty;
                this.m_reportFilter.Columns.Add("columnName" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnName" + progress] = string.Empty;
            }

            return TzCommandError.None;
        }

        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError returnValue = base.GetFilter(TZ_CI, dtFilter);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            DataTable dtCostCenters = null;
            // The returned table must have code and name columns, because the From and To lookups
            // below select and read them.
            returnValue = TZ_CI.GetCostCenterTable(true, false, true, true, ref dtCostCenters);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            DataTable dtAllBudget = null;
            dbManager.Table = TzTable.Budget;
            dbManager.SelFlt = dbManager.SelFlt.All;
            // Only the client criterion is set on this fresh manager, so every budget of the
            // client is loaded; that table also serves as the published list of budgets.
            dbManager.Criteria.Add(TzBudgetFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            returnValue = dbManager.dbSelect(out dtAllBudget);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            dtAllBudget.TableName = "AllBudgets";

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                // CreateFilter defaults these to empty strings, and the Trim checks below then
                // skip the name lookup for that end.
                string from = (string)this.m_reportFilter.Rows[0]["columnFrom" + progress];
                string to = (string)this.m_reportFilter.Rows[0]["columnTo" + progress];

                // Only Budget-type columns get columnName here, and only when a budget id other
                // than -1 is chosen.
                if ((int)this.FilterRow["columnType" + progress] == (int)TzAmountReportColumnType.Budget)
                {
                    if ((int)this.FilterRow["columnItemFID" + progress] != -1)
                    {
                        // The id is an int, so it needs no quoting; for example, id 7 gives
                        // "budgetID = 7". An id with no matching budget leaves columnName
                        // unchanged.
                        DataRow[] budget = dtAllBudget.Select(
                            "budgetID = " + this.FilterRow["columnItemFID" + progress]);
                        if (budget.Length > 0)
                        {
                            this.FilterRow["columnName" + progress] = budget[0]["name"];
                        }
                    }
                }

                // The rows returned here are cost-centre rows, despite the variable name. A code
                // with no match keeps the earlier columnNameFrom value.
                if (from.Trim() != string.Empty)
                {
                    // Single quotes are doubled so the code can sit inside a quoted
                    // DataTable.Select literal; for example, A'1 becomes 'A''1'.
                    DataRow[] budget = dtCostCenters.Select("code = '" + from.Trim().Replace("'", "''") + "'");
                    if (budget.Length > 0)
                    {
                        this.m_reportFilter.Rows[0]["columnNameFrom" + progress] = budget[0]["name"];
                    }
                }

                // The To end is resolved independently of From, so a range can end up with only
                // one of its two names filled.
                if (to.Trim() != string.Empty)
                {
                    DataRow[] budget = dtCostCenters.Select("code = '" + to.Trim().Replace("'", "''") + "'");
                    if (budget.Length > 0)
                    {
                        this.m_reportFilter.Rows[0]["columnNameTo" + progress] = budget[0]["name"];
                    }
                }
            }

            // Publishes both lookup tables with the filter output.
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtCostCenters);
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtAllBudget);
            return returnValue;
        }
    }
}
