namespace JalraRex
{
    /// <summary>
    /// Base of the payment order reports (TzAdivceSettlementReport); they use only what every
    /// report has.
    /// </summary>
    internal abstract class TzOrderReportBase : TzReportBase
    {
    }
}
