/*
 * Runs the cost center statement on project cost centers. It adds a wholeProject filter flag that
 * drives IsProjectWhole, and that flag lifts the date range of the posting query.
 */
using System;
using IxtaVik;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzProjectStatementReport : TzCostCenterStatementReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceProjectStatementType; } }

        protected override bool IsProject { get { return true; } }
        protected override bool IsProjectWhole { get { return (bool)FilterRow["wholeProject"]; } }


        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // The flag is false by default, so the statement keeps the date range until a whole
            // project is asked for.
            m_reportFilter.Columns.Add("wholeProject", typeof(bool));
            FilterRow["wholeProject"] = false;

            return IxtaVik.TzCommandError.Ok;
        }
    }
}
