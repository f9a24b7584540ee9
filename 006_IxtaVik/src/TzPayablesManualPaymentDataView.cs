namespace IxtaVik
{
	public enum TzPayablesManualPaymentDataView
	{
		Confirmed,
		Date,
		PaymentType_PAMAP
	}
}
