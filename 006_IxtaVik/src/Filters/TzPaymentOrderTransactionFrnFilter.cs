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
		// The order of the transaction's detail.
		[TzReference("PaymentOrderID", TzPaymentOrderTransactionFilter.PaymentOrderDetailID, TzPaymentOrderDetailFilter.PaymentOrderID)]
		PaymentOrderID,
		PaymentRunFID,
		SPaymentFID
	}
}
