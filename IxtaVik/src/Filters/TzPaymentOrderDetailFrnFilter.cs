namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail, true)]
	public enum TzPaymentOrderDetailFrnFilter
	{
		// A detail's client is its order's (the export limits the details to the client by PaymentOrderFID).
		[TzReference("ClientFID", TzPaymentOrderDetailFilter.PaymentOrderID, TzPaymentOrderFrnFilter.ClientFID)]
		ClientFID,
		ClientID = ClientFID,
		PaymentOrderFID = ClientFID,
		DC_BankConnectionSettings,
		DC_BankStatment,
		DocDate,
		FiscalYearFID,
		PaymentOrderDate,
		PaymentOrderType
	}
}
