namespace IxtaVik
{
	public enum TzPaymentDetailsFilter
	{
		// A detail's payment: its posting's transaction (the payment's, as OnPayment.GetPaymentDetail selects them).
		[TzField("TransactionFID", TzFieldType.Guid)]
		Payment
	}
}
