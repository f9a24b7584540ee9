namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail, true)]
	public enum TzPaymentOrderDetailFrnFilter
	{
		ClientFID,
		ClientID,
		DC_BankConnectionSettings,
		DC_BankStatment,
		DocDate,
		FiscalYearFID,
		PaymentOrderDate,
		PaymentOrderFID,
		PaymentOrderType
	}
}
