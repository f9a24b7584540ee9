namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice, true)]
	public enum TzPaymentOrderInvoiceFrnFilter
	{
		ClientFID,
		ClientNum,
		DocDate,
		FIDPostingFRN,
		FiscalYearFID,
		ID,
		OrderNum,
		PaymentNum,
		PaymentOrderDate,
		PaymentOrderFID,
		PaymentOrderID,
		PaymentOrderTransactionFID,
		PaymentRunFID,
		TransactionNum
	}
}
