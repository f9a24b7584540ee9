namespace IxtaVik
{
	public enum TzPayablesPaymentRunDataView
	{
		Settled
	}
}
