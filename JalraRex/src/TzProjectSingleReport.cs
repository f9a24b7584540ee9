/*
 * A single project report that uses one cost center field restricted to project cost centers, with
 * previous-year figures and RespectToBalance off. CreateFilter adds a wholeProject flag, default
 * false, and IsProjectWhole reads it back.
 */
using System;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzProjectSingleReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceProjectSingleType; } }

        protected override int CostCenterFieldCount { get { return 1; } }
        protected override bool IsProjectCostCenters { get { return true; } }
        /// <summary>
        /// The cast needs the wholeProject column and a non-null value, which CreateFilter
        /// supplies; reading the value before CreateFilter has run would fail.
        /// </summary>
        protected override bool IsProjectWhole { get { return (bool)FilterRow["wholeProject"]; } }


        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            m_reportFilter.Columns.Add("wholeProject", typeof(bool));
            FilterRow["wholeProject"] = false;

            return IxtaVik.TzCommandError.Ok;
        }

        protected override bool CostCenterWithPrevYear { get { return false; } }
        protected override bool RespectToBalance { get { return false; } }
    }
}
