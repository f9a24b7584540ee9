namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderInvoice, true)]
	public enum TzPaymentOrderInvoiceFrnFilter
	{
		// An invoice's client is its transaction's (the export limits the invoices to the client by PaymentOrderTransactionFID).
		[TzReference("ClientFID", TzPaymentOrderInvoiceFilter.PaymentOrderTransactionID, TzPaymentOrderTransactionFrnFilter.ClientFID)]
		ClientFID,
		PaymentOrderTransactionFID = ClientFID,
		ClientNum,
		DocDate,
		FIDPostingFRN,
		FiscalYearFID,
		ID,
		OrderNum,
		PaymentNum,
		PaymentOrderDate,
		// The order of the invoice's transaction.
		[TzReference("PaymentOrderID", TzPaymentOrderInvoiceFilter.PaymentOrderTransactionID, TzPaymentOrderTransactionFrnFilter.PaymentOrderID)]
		PaymentOrderID,
		// The order of the invoice's transaction, as the status report's sync and DeletePaymentOrder find an order's invoices by it.
		PaymentOrderFID = PaymentOrderID,
		PaymentRunFID,
		TransactionNum
	}
}
