/*
 * Specializes the party turnover report for creditors: its report type, person role and data view
 * are the creditor values, and all other behavior comes from TzPartyTurnoverReport.
 */
using System;
using IxtaVik;

namespace JalraRex
{
    class TzCreditorTurnoverReport : TzPartyTurnoverReport
    {
        internal override TzReportType Type
        {
            get { return TzReportType.rptCreditorTurnover; }
        }
        protected override TzPersonRole PersonRole
        {
            get { return TzPersonRole.prCreditor; }
        }

        internal override TzDataViewEnum DataViewType { get { return TzDataViewEnum.avCreditor; } }

        /// <summary>
        /// Constructeur
        /// </summary>
        public TzCreditorTurnoverReport()
        {

        }
    }
}
