using System.Data;

using TelbeNix;
using IxtaVik;

namespace JalraRex {
    /// <summary>
    /// Client list report
    /// </summary>
    internal class TzClientsListReport : TzClientBaseReport {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type {
            get {
              return TzReportType.ClientList;
            }
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <param name="dtFilter">The dt filter.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter) {
            TzCommandError Err = base.GetFilter(TZ_CI, dtFilter);
            if (Err != TzCommandError.NoError)
                return Err;

            // clientGuid is reset after the base filter runs, so this list always covers every
            // client the user has, whatever was chosen before. Column lookup by name in a
            // DataTable ignores case, so this is the clientGUID column.
            m_reportFilter.Rows[0]["clientGuid"] = System.Guid.Empty; // Force report for all clients !!!

            return Err;
        }
    }
}
