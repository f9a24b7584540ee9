namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrder)]
	public enum TzPaymentOrderFilter
	{
		PaymentOrderID,
		ID = PaymentOrderID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		[TzField("Date", TzFieldType.DateTime)]
		Date,
		DocDate,
		DocNoExternal,
		DrawProcessStatus,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		[TzField("Number", TzFieldType.Integer0)]
		Number,
		OrderDataDateCancel,
		[TzField("OrderSettings", TzFieldType.String)]
		OrderSettings,
		[TzField("OrderState", TzFieldType.Integer0)]
		OrderState,
		[TzField("OrderStateMessage", TzFieldType.String)]
		OrderStateMessage,
		[TzField("OrderType", TzFieldType.Integer0)]
		OrderType,
		PaymentOrderTypeEnum = OrderType,
		Type = OrderType,
		Text
	}
}
