namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail)]
	public enum TzPaymentOrderDetailFilter
	{
		[TzField("PaymentOrderDetailID", TzFieldType.Guid)]
		PaymentOrderDetailID,
		[TzField("DispatchNumber", TzFieldType.Integer0)]
		DispatchNumber,
		[TzField("GiroParticipationNumber", TzFieldType.Integer0)]
		GiroParticipationNumber,
		OrderID,
		ParentID,
		PaymentID,
		PaymentOrderFID,
		PaymentOrderID,
		[TzField("PaymentRunDetailFID", TzFieldType.Guid)]
		PaymentRunDetailFID,
		[TzField("PositionNumber", TzFieldType.Integer0)]
		PositionNumber,
		State,
		StateMessage
	}
}
