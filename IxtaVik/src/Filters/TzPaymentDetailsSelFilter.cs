namespace IxtaVik
{
	public enum TzPaymentDetailsSelFilter
	{
		All
	}
}
