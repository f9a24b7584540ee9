using System;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Generic party report that keeps every base behaviour and only supplies its report type.
    /// </summary>
    class TzPartyReport : TzPartyBaseReport
    {
        /// <summary>
        /// renvoi le rapport en cours
        /// </summary>
        internal override TzReportType Type
        {
            get { return TzReportType.rptParty; }
        }
    }
}
