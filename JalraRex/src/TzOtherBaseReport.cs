using System;
using System.Windows.Forms;

using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Date interval and COA based report base class
    /// </summary>
    internal abstract class TzOtherBaseReport : TzReportBase
    {

        /// <summary>
        /// Creates the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            // Only the base filter is created; this report adds no filter columns of its own.
            TzCommandError Err = base.CreateFilter(TZ_CI);
            if (Err != TzCommandError.NoError)
                return Err;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Gets the data member.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            // No data member is built here; the method always returns NoError and leaves
            // m_dataMember unchanged.
            return TzCommandError.NoError;
        }
    }

    /// <summary>
    /// Date interval and COA based report class
    /// </summary>
    internal class TzManagmentReport : TzOtherBaseReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            // The management report uses the inherited empty data member and base filter.
            get { return TzReportType.ManagementReport; }
        }
    }
}
