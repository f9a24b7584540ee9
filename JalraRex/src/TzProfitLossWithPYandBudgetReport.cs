/*
 * A profit and loss report with previous-year and budget figures that differs from the base
 * chart-of-accounts report only in turning off ResetBudget.
 */
using System;
using System.Windows.Forms;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzProfitLossWithPYandBudgetReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOAPLWithPYandBudgType; } }

        protected override bool ResetBudget { get { return false; } }
    }
}
