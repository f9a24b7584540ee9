/*
 * Fixes the transaction type to None, so GetFilter lists payments of every type.
 */
using IxtaVik;

namespace JalraRex
{
	internal abstract class TzPaymentJournalBaseReport : TzPaymentBaseReport
	{
		#region Abstract
		protected override TzPaymentTransactionType PaymentTransactionType { get { return TzPaymentTransactionType.None; } }
		#endregion
	}
}
