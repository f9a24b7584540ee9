namespace IxtaVik
{
	public enum TzPaymentToHide
	{
		BankWire,
		Cash
	}
}
