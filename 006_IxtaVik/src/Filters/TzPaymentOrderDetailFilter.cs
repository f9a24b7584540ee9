namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderDetail)]
	public enum TzPaymentOrderDetailFilter
	{
		[TzField("PaymentOrderDetailID", TzFieldType.Guid)]
		PaymentOrderDetailID,
		[TzField("DispatchNumber", TzFieldType.Integer0)]
		DispatchNumber,
		// A payment's block is numbered by its dispatch number (SavePaymentOrder), as the file's ids (TzPaymentOrderHelper) name it.
		PositionNumber = DispatchNumber,
		[TzField("GiroParticipationNumber", TzFieldType.Integer0)]
		GiroParticipationNumber,
		OrderID,
		ParentID,
		PaymentID,
		PaymentOrderFID,
		PaymentOrderID,
		[TzField("PaymentRunDetailFID", TzFieldType.Guid)]
		PaymentRunDetailFID,
		State,
		StateMessage
	}
}
