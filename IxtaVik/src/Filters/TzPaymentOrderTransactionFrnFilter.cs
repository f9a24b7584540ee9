namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction, true)]
	public enum TzPaymentOrderTransactionFrnFilter
	{
		// A transaction's client is its detail's (the export limits the transactions to the client by PaymentOrderDetailFID).
		[TzReference("ClientFID", TzPaymentOrderTransactionFilter.PaymentOrderDetailID, TzPaymentOrderDetailFrnFilter.ClientFID)]
		ClientFID,
		PaymentOrderDetailFID = ClientFID,
		DocDate,
		FiscalYearFID,
		[TzField("ID", TzFieldType.Guid)]
		ID,
		// The order of the transaction's detail.
		[TzReference("PaymentOrderID", TzPaymentOrderTransactionFilter.PaymentOrderDetailID, TzPaymentOrderDetailFilter.PaymentOrderID)]
		PaymentOrderID,
		// The order of the transaction's detail, as the status report's sync, SetOrderState and DeletePaymentOrder find an order's transactions by it.
		ParentID = PaymentOrderID,
		// The same, as the order import's update (TzPaymentOrderManager.DeletePaymentOrder) deletes an order's transactions by it.
		PaymentOrderFID = PaymentOrderID,
		PaymentRunFID,
		SPaymentFID
	}
}
