using System.Data;

using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Client address label
    /// </summary>
    internal class TzClientAddressLabelReport : TzClientBaseReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            get { return TzReportType.ClientLabel; }
        }

        /// <summary>
        /// Marks this report as label output rather than a list.
        /// </summary>
        internal override bool IsLabel
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <param name="dtFilter">The dt filter.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            // Nothing is added to the inherited filter handling; the override only delegates to
            // the base.
            return base.GetFilter(TZ_CI, dtFilter);
        }
    }
}
