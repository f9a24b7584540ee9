namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail)]
	public enum TzPaymentOrderDetailFilter
	{
		PaymentOrderDetailID,
		DispatchNumber,
		GiroParticipationNumber,
		OrderID,
		ParentID,
		PaymentID,
		PaymentOrderFID,
		PaymentOrderID,
		PaymentRunDetailFID,
		PositionNumber,
		State,
		StateMessage
	}
}
