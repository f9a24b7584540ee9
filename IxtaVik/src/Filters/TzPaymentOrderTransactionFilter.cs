namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction)]
	public enum TzPaymentOrderTransactionFilter
	{
		[TzField("PaymentOrderTransactionID", TzFieldType.Guid)]
		ID,
		Nr,
		[TzField("Number", TzFieldType.Integer0)]
		Number,
		// A transaction's number in its order (SavePaymentOrder), by which the order's file sorts and names it.
		PositionNumber = Number,
		TransactionID = Number,
		[TzField("PaymentOrderDetailID", TzFieldType.Guid)]
		PaymentOrderDetailID,
		// The transaction's detail, as the order's import finds a detail's transactions by it.
		PaymentOrderDetailFID = PaymentOrderDetailID,
		// The transaction's detail, as the status report's sync finds a detail's transactions by it.
		ParentID = PaymentOrderDetailID,
		State,
		StateMessage
	}
}
