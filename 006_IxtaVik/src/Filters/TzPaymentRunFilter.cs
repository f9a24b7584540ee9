namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun)]
	public enum TzPaymentRunFilter
	{
		PaymentRunID,
		ID = PaymentRunID,
		BankAccountFID,
		Date,
		FID,
		Fk1,
		HasForeignCurrency,
		HasValuta,
		IsCancled,
		IsDispatched,
		IsFileCreated,
		IsPrinted,
		IsSent,
		NumberRangeFID,
		PaymentFID,
		PaymentID,
		[TzField("PaymentMethod", TzFieldType.Integer0)]
		PaymentMethod,
		PaymentOrderDetailID,
		PaymentRunDate,
		PaymentRunNumber,
		Pk0,
		SentDate,
		Transaction,
		TransactionFID,
		transactionID
	}
}
