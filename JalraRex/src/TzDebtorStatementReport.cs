/*
 * Describes the debtor statement through the shared party statement logic, supplying the report
 * type, the person role and the fallback data view.
 */
using System;

namespace JalraRex
{
	/// <summary>
	/// DebtorStatementReport
	/// </summary>
	internal class TzDebtorStatementReport : TzPartyStatementReport
	{
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.DEBITORSTATEMENT; } }

        protected override IxtaVik.TzPersonRole PersonRole { get { return IxtaVik.TzPersonRole.DEBITOR; } }

        /// <summary>
        /// UseAuthorizedFilter is not overridden, so the base value false leaves postings
        /// unfiltered by authorization.
        /// </summary>
        protected override IxtaVik.TzDataViewEnum DataViewType { get { return IxtaVik.TzDataViewEnum.PARTYDEBTORSCURRENCY; } }
    }
}
