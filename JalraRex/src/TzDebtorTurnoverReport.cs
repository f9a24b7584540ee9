/*
 * Specializes the party turnover report for debtors. Its report type, person role and data view
 * are the debtor values, paralleling the creditor turnover report, and everything else is
 * inherited.
 */
using System;
using IxtaVik;

namespace JalraRex
{
    class TzDebtorTurnoverReport : TzPartyTurnoverReport
    {
        internal override TzReportType Type
        {
            get { return TzReportType.rptDebtorTurnover; }
        }
        protected override TzPersonRole PersonRole
        {
            get {
                return TzPersonRole.prDebtor;
            }
        }
        internal override TzDataViewEnum DataViewType { get { return TzDataViewEnum.avDebtor; } }
        /// <summary>
        /// Constructeur
        /// </summary>
        public TzDebtorTurnoverReport()
        {

        }
    }
}
