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
		[TzField("PaymentID", TzFieldType.Guid)]
		PaymentID,
		// The detail's payment, as the payments' import (OrderID) and the order's import (its run, PaymentRunDetailFID) read it.
		OrderID = PaymentID,
		PaymentRunDetailFID = PaymentID,
		[TzField("PaymentOrderID", TzFieldType.Guid)]
		PaymentOrderID,
		// The detail's order, as the order's import finds its details by it.
		PaymentOrderFID = PaymentOrderID,
		// The detail's order, as the status report's sync, SetOrderState, GetSyncOrders and DeletePaymentOrder find an order's details by it.
		ParentID = PaymentOrderID,
		State,
		StateMessage
	}
}
