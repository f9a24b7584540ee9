namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction)]
	public enum TzPaymentOrderTransactionFilter
	{
		[TzField("PaymentOrderTransactionID", TzFieldType.Guid)]
		ID,
		Nr,
		Number,
		[TzField("ParentID", TzFieldType.Guid)]
		ParentID,
		PaymentOrderDetailFID,
		[TzField("PaymentOrderDetailID", TzFieldType.Guid)]
		PaymentOrderDetailID,
		[TzField("PositionNumber", TzFieldType.Integer0)]
		PositionNumber,
		State,
		StateMessage,
		[TzField("TransactionID", TzFieldType.Integer1m)]
		TransactionID
	}
}
