namespace IxtaVik
{
	public enum TzReceivablesPaymentRunDataView
	{
		Settled
	}
}
