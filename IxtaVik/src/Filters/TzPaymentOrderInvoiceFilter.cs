namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice)]
	public enum TzPaymentOrderInvoiceFilter
	{
		[TzField("PaymentOrderInvoiceID", TzFieldType.Integer1m)]
		ID,
		ceInvoiceFID,
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		// The order saves its invoices (the keys of PreparePostings' groups) under PostingID, its import reads them as InvoiceFID.
		PostingID = InvoiceID,
		InvoiceFID = InvoiceID,
		[TzField("PaymentOrderTransactionID", TzFieldType.Guid)]
		PaymentOrderTransactionID,
		// The invoice's transaction, as the order's import finds a transaction's invoices by it.
		PaymentOrderTransactionFID = PaymentOrderTransactionID
	}
}
