namespace IxtaVik
{
	public enum TzPaymentSelFilter
	{
		All
	}
}
