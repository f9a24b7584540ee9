namespace IxtaVik
{
	public enum TzReceivablesManualPaymentDataView
	{
		Confirmed,
		Date,
		PaymentType
	}
}
