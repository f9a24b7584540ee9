/*
 * A chart-of-accounts statement that works with seven cost center fields; its CreateFilter and
 * GetFilter only pass through the base result.
 */
using System;
using System.Data;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzCostCenterReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOAStatementType; } }

        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            return IxtaVik.TzCommandError.Ok;
        }

        internal override  IxtaVik.TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            return base.GetFilter(TZ_CI, dtFilter);
        }

        /// <summary>
        /// Seven cost center fields, where the single cost center reports use one.
        /// </summary>
        protected override int CostCenterFieldCount { get { return 7; } }
    }
}
