namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction, true)]
	public enum TzPaymentOrderTransactionFrnFilter
	{
		ClientFID,
		DocDate,
		FiscalYearFID,
		[TzField("ID", TzFieldType.Guid)]
		ID,
		ParentID,
		PaymentOrderDetailFID,
		PaymentOrderFID,
		PaymentOrderID,
		PaymentRunFID,
		SPaymentFID
	}
}
