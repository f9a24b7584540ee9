namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrder)]
	public enum TzPaymentOrderFilter
	{
		PaymentOrderID,
		ID = PaymentOrderID,
		ClientFID,
		Date,
		DocDate,
		DocNoExternal,
		DrawProcessStatus,
		FiscalYearFID,
		FiscalYearID,
		Number,
		OrderDataDateCancel,
		OrderSettings,
		OrderState,
		OrderStateMessage,
		OrderType,
		PaymentOrderTypeEnum,
		Text,
		Type
	}
}
