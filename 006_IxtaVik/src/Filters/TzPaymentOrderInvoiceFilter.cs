namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice)]
	public enum TzPaymentOrderInvoiceFilter
	{
		ceInvoiceFID,
		[TzField("InvoiceFID", TzFieldType.Guid)]
		InvoiceFID,
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		PaymentOrderTransactionFID,
		[TzField("PaymentOrderTransactionID", TzFieldType.Guid)]
		PaymentOrderTransactionID,
		PostingID
	}
}
