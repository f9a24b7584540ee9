/*
 * Sets up the chart-of-accounts report for one cost center field, with previous-year figures on
 * and budget reset off; the other single cost center reports derive from it.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzCostCenterSingleReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCostCenterSingleType; } }

        protected override int CostCenterFieldCount { get { return 1; } }
        protected override bool CostCenterWithPrevYear { get { return true; } }
        protected override bool ResetBudget { get { return false; } }
    }
}
