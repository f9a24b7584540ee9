namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrder)]
	public enum TzPaymentOrderFilter
	{
		ClientFID,
		Date,
		DocDate,
		DocNoExternal,
		DrawProcessStatus,
		FiscalYearFID,
		FiscalYearID,
		ID,
		Number,
		OrderDataDateCancel,
		OrderSettings,
		OrderState,
		OrderStateMessage,
		OrderType,
		PaymentOrderID,
		PaymentOrderTypeEnum,
		Text,
		Type
	}
}
