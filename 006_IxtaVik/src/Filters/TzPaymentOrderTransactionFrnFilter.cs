namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentOrderTransaction, true)]
	public enum TzPaymentOrderTransactionFrnFilter
	{
		ClientFID,
		DocDate,
		FiscalYearFID,
		ID,
		ParentID,
		PaymentOrderDetailFID,
		PaymentOrderFID,
		PaymentOrderID,
		PaymentRunFID,
		SPaymentFID
	}
}
