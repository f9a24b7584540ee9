namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrder, true)]
	public enum TzPaymentOrderFrnFilter
	{
		Active,
		BankConnectionSettingsFID,
		// The order's client is its fiscal year's.
		[TzReference("ClientFID", TzPaymentOrderFilter.FiscalYearFID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		ClientID = ClientFID,
		Freelancer = ClientFID
	}
}
