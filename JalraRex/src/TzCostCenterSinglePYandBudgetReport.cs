/*
 * A single cost center report variant with previous-year and budget figures that differs from its
 * base only in its report type and in turning off RespectToBalance.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzCostCenterSinglePYandBudgetReport : TzCostCenterSingleReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCostCenterSingleWithPYandBudgType; } }

        protected override bool RespectToBalance { get { return false; } }
    }
}
