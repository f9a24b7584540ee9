namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail)]
	public enum TzPaymentOrderDetailFilter
	{
		DispatchNumber,
		GiroParticipationNumber,
		OrderID,
		ParentID,
		PaymentID,
		PaymentOrderDetailID,
		PaymentOrderFID,
		PaymentOrderID,
		PaymentRunDetailFID,
		PositionNumber,
		State,
		StateMessage
	}
}
