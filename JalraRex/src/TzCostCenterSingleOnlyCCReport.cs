/*
 * A single cost center report that sets UseCCIsEmpty, takes the Name2 dependent field from the
 * first cost center field and turns off RespectToBalance.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzCostCenterSingleOnlyCCReport : TzCostCenterSingleReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCostCenterSingeOnlyCCType; } }

        protected override bool UseCCIsEmpty { get { return true; } }
        protected override string Name2DependentFieldName { get { return GetCostCenterFieldName(1, false); } }
        protected override bool RespectToBalance { get { return false; } }
    }
}
