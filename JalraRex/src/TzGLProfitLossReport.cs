/*
 * A profit and loss report that only sets its report type and takes all behavior from
 * TzGLCOABaseReport.
 */
using System;
using System.Windows.Forms;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzGLProfitLossReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOAPLType; } }
    }
}
