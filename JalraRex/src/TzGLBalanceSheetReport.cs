/*
 * A balance sheet report that only sets its report type and takes all behavior from
 * TzGLCOABaseReport.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzGLBalanceSheetReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOABSType; } }
    }
}
