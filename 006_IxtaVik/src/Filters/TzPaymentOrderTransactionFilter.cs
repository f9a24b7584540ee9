namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction)]
	public enum TzPaymentOrderTransactionFilter
	{
		Nr,
		Number,
		ParentID,
		PaymentOrderDetailFID,
		PaymentOrderDetailID,
		PositionNumber,
		State,
		StateMessage,
		TransactionID
	}
}
