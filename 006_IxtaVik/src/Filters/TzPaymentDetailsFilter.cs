namespace IxtaVik
{
	public enum TzPaymentDetailsFilter
	{
		Payment
	}
}
