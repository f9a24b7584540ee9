namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrder, true)]
	public enum TzPaymentOrderFrnFilter
	{
		Active,
		BankConnectionSettingsFID,
		ClientFID,
		ClientID,
		Freelancer
	}
}
