/*
 * A simple balance report that shows only accounts and turns on the nominal carried-forward
 * calculation.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzGLSimpleBalanceReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOASimpleBalanceType; } }

        protected override bool ShowOnlyAccounts { get { return true; } }
        protected override bool CalculateNominalCF { get { return true; } }
    }
}
