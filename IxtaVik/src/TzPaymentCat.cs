namespace IxtaVik
{
	public enum TzPaymentCat
	{
		PKDFR,
		PKKFR
	}
}
