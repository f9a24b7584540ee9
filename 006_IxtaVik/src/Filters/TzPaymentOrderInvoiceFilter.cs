namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice)]
	public enum TzPaymentOrderInvoiceFilter
	{
		[TzField("PaymentOrderInvoiceID", TzFieldType.Integer1m)]
		ID,
		ceInvoiceFID,
		[TzField("InvoiceFID", TzFieldType.Guid)]
		InvoiceFID,
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		// The order saves its invoices (the keys of PreparePostings' groups) under PostingID.
		PostingID = InvoiceID,
		PaymentOrderTransactionFID,
		[TzField("PaymentOrderTransactionID", TzFieldType.Guid)]
		PaymentOrderTransactionID
	}
}
