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
		// The order of the invoice's transaction.
		[TzReference("PaymentOrderID", TzPaymentOrderInvoiceFilter.PaymentOrderTransactionID, TzPaymentOrderTransactionFrnFilter.PaymentOrderID)]
		PaymentOrderID,
		PaymentOrderTransactionFID,
		PaymentRunFID,
		TransactionNum
	}
}
