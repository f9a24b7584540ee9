/*
 * Is the balance-list form of the multi-amount report. It adds two per-column filter fields: the
 * columnIsCF flag, which the base class's balance columns read, and a display name. After the base
 * filter resolution, GetFilter loads the client's budgets and sets each column's name. Balance
 * columns take the name of their chosen fiscal year, and Budget columns take the name of their
 * chosen budget. The budget list is published as AllBudgets.
 */
using System.Data;
using IxtaVik;

namespace JalraRex
{
    internal class TzMultiBalanceReport : TzMultiAmountReport
    {
        internal override TzReportType Type => TzReportType.BalanceListMulti;

        /// <summary>
        /// Runs after the base CreateFilter, so the shared per-column fields already exist and only
        /// the flag and name fields are added here.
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
                this.m_reportFilter.Columns.Add("columnIsCF" + progress, typeof(bool));
                this.m_reportFilter.Rows[0]["columnIsCF" + progress] = false;
            }

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                this.m_reportFilter.Columns.Add("columnName" + progress, typeof(string));
                this.m_reportFilter.Rows[0]["columnName" + progress] = string.Empty;
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// The base GetFilter must run first, since it loads dtFiscalYear, which the Balance case
        /// below searches.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError returnValue = base.GetFilter(TZ_CI, dtFilter);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            DataTable dtAllBudget = null;
            dbManager.Table = TzTable.Budget;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzBudgetFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            returnValue = dbManager.dbSelect(out dtAllBudget);
            if (returnValue != TzCommandError.None)
            {
                return returnValue;
            }

            dtAllBudget.TableName = "AllBudgets";

            for (int progress = 1; progress <= this.ColumnCount; progress++)
            {
                // Each name is cleared first, so a column whose fiscal year or budget cannot be
                // found ends up with an empty name. Columns of other types also stay empty.
                this.FilterRow["columnName" + progress] = string.Empty;
                TzAmountReportColumnType columnType =
                    (TzAmountReportColumnType)(int)this.FilterRow["columnType" + progress];
                switch (columnType)
                {
                    case TzAmountReportColumnType.Balance:
                        // A Balance column with no chosen fiscal year (-1), or with an ID not
                        // found among the client's fiscal years, keeps its empty name.
                        if ((int)this.FilterRow["fiscalYearFID" + progress] == -1)
                        {
                            continue;
                        }

                        DataRow[] fy = this.dtFiscalYear.Select(
                            "fiscalYearID = " + this.FilterRow["fiscalYearFID" + progress]);
                        if (fy.Length == 0)
                        {
                            continue;
                        }

                        this.FilterRow["columnName" + progress] = fy[0]["name"];
                        break;
                    case TzAmountReportColumnType.Budget:
                        // A Budget column takes the name of the first budget whose ID matches its
                        // item, if any.
                        if ((int)this.FilterRow["columnItemFID" + progress] != -1)
                        {
                            DataRow[] budget = dtAllBudget.Select(
                                "budgetID = " + this.FilterRow["columnItemFID" + progress]);
                            if (budget.Length > 0)
                            {
                                this.FilterRow["columnName" + progress] = budget[0]["name"];
                            }
                        }

                        break;
                }
            }

            TzReportBase.AddOutReportFilterTable(TZ_CI, dtAllBudget);
            return returnValue;
        }
    }
}
