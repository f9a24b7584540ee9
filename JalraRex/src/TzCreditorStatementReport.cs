/*
 * Describes the creditor statement. It plugs creditor-specific values into the shared party
 * statement logic: the report type, the person role, the fallback data view and whether the
 * authorization filter is applied.
 */
using System;

namespace JalraRex
{
	/// <summary>
	/// CreditorStatementReport
	/// </summary>
	internal class TzCreditorStatementReport : TzPartyStatementReport
	{
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.CREDITORSTATEMENT; } }

        protected override IxtaVik.TzPersonRole PersonRole { get { return IxtaVik.TzPersonRole.CREDITOR; } }

        /// <summary>
        /// True, so the inclNotAuthorized filter value can restrict postings to fully authorized
        /// ones.
        /// </summary>
        protected override bool UseAuthorizedFilter { get { return true; } }

        protected override IxtaVik.TzDataViewEnum DataViewType { get { return IxtaVik.TzDataViewEnum.PARTYCREDITORSCURRENCY; } }
    }
}
