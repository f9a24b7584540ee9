namespace IxtaVik
{
	public enum TzReceivablesESRPaymentDataView
	{
		Settled
	}
}
