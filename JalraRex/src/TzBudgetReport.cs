/*
 * Configures the chart-of-accounts report for budgets: 12 budget months, "budget" as the Name2
 * dependent field, one cost center field with previous-year figures, and neither budget reset nor
 * RespectToBalance. CreateFilter turns off the four inclusion flags and, if no account area is
 * set, picks the client's first non-deleted area.
 */
using System;
using System.Windows.Forms;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzBudgetReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOABudgetType; } }

        protected override int MaxBudgetMonthCount { get { return 12; } }

        protected override string Name2DependentFieldName { get { return "budget"; } }

        #region CostCenterReport

        protected override int CostCenterFieldCount { get { return 1; } }
        protected override bool CostCenterWithPrevYear { get { return true; } }
        protected override bool ResetBudget { get { return false; } }
        #endregion

        protected override bool RespectToBalance { get { return false; } }

        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // By default, empty items, zero accounts, zero groups and zero counter-result rows are
            // excluded from the report.
            m_reportFilter.Rows[0]["inclEmptyItem"] = false;
            m_reportFilter.Rows[0]["inclZeroAccount"] = false;
            m_reportFilter.Rows[0]["inclZeroGroup"] = false;
            m_reportFilter.Rows[0]["inclZeroCounterResult"] = false;

            // A value of -1 means no account area is set, so a default is looked up.
            if ((int)FilterRow["accAreaFID"] == -1)
            {
                // set initial account area
                IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);
                dbManager.Table = IxtaVik.TzTable.AccountAreaTable;
                dbManager.SelFlt = dbManager.SelFlt.Empty | IxtaVik.TzAccountAreaFilter.Code | IxtaVik.TzAccountAreaFilter.AccountAreaID;
                dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID);
                dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.IsDeleted, IxtaVik.TzSQLOperator.Equal, false);

                IxtaVik.TzDataTable dt = null;
                cmdError = dbManager.dbSelect(out dt);
                if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

                // If the client has no non-deleted account area, accAreaFID stays at -1.
                if (dt.Rows.Count > 0)
                {
                    // The first returned row is taken, and no ordering criterion is set, so the
                    // chosen area follows the query's row order.
                    FilterRow["accAreaFID"] = dt.Rows[0][IxtaVik.TzAccountAreaFilter.AccountAreaID].Value;
                }
            }

            return IxtaVik.TzCommandError.Ok;
        }
    }
}
