using System;
using System.Windows.Forms;

using TelbeNix;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Date interval and COA based report base class
    /// </summary>
    internal abstract class TzOtherCOABasedReport : TzCOABaseReport
    {
    }

    /// <summary>
    /// General profits and losses report
    /// </summary>
    internal class TzProfitLossWithPYReport : TzOtherCOABasedReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            // All behaviour comes from TzCOABaseReport; the report type alone picks the layout and
            // data.
            get { return TzReportType.GeneralProfitAndLossWithPy; }
        }
    }

    /// <summary>
    /// General profits and losses diff report
    /// </summary>
    internal class TzProfitLossWithPYandBudgetandDiffReport : TzOtherCOABasedReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            // This type combines prior year, budget and difference columns.
            get { return TzReportType.GeneralProfitAndLossWithPyBudgetAndDif; }
        }

        /// <summary>
        /// Gets a value indicating whether [reset budget].
        /// </summary>
        /// <value><c>true</c> if [reset budget]; otherwise, <c>false</c>.</value>
        protected override bool ResetBudget
        {
            // Returning false keeps budget values; the other COA reports here use the inherited
            // setting.
            get { return false; }
        }
    }

    /// <summary>
    /// General profits and losses diff report
    /// </summary>
    internal class TzProfitLossWithPYandDiffReport : TzOtherCOABasedReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            get { return TzReportType.GeneralProfitAndLossWithPyAndDif; }
        }
    }

    /// <summary>
    /// General balance sheet report
    /// </summary>
    internal class TzBalanceSheetWithPYReport : TzOtherCOABasedReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            // Balance sheet variants differ from the profit and loss ones only in the report type
            // returned.
            get { return TzReportType.GeneralBalanceSheetWithPy; }
        }
    }

    /// <summary>
    /// General balance sheet diff report
    /// </summary>
    internal class TzBalanceSheetWithPYandDiffReport : TzOtherCOABasedReport
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type
        {
            get { return TzReportType.GeneralBalanceSheetWithPyAndDif; }
        }
    }
}
