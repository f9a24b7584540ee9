using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Base of the payment order reports (TzAdivceSettlementReport): payment reports of the
    /// creditors' payment runs, with the payment reports' filter (paymentFID, onlyNotConfirmed),
    /// their list of payments, and the combine flags TzPaymentBaseReport reads.
    /// </summary>
    internal abstract class TzOrderReportBase : TzPaymentBaseReport
    {
        protected override TzPersonRole PersonRole { get { return TzPersonRole.Creditor; } }
        protected override TzPaymentTransactionType PaymentTransactionType { get { return TzPaymentTransactionType.PaymentRun; } }

        /// <summary>An order report selects its payments itself (GetDataMember).</summary>
        protected override TzCommandError OnGetPaymentList(TzNetClient TZ_CI, ref DataTable dtPayment)
        {
            return TzCommandError.NO_DATA;
        }
    }
}
