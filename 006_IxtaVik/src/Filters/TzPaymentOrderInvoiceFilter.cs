namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice)]
	public enum TzPaymentOrderInvoiceFilter
	{
		ceInvoiceFID,
		InvoiceFID,
		InvoiceID,
		PaymentOrderTransactionFID,
		PaymentOrderTransactionID,
		PostingID
	}
}
