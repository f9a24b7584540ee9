namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun)]
	public enum TzPaymentRunFilter
	{
		PaymentRunID,
		ID = PaymentRunID,
		BankAccountFID,
		// The payment saves the run's bank account (PreparePayment's retBankAccountFID) under its number.
		PaymentRunNumber = BankAccountFID,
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
		// The run row of an order detail's payment (its detail has the payment's ID).
		PaymentOrderDetailID = PaymentID,
		[TzField("PaymentMethod", TzFieldType.Integer0)]
		PaymentMethod,
		PaymentRunDate,
		Pk0,
		SentDate,
		Transaction,
		TransactionFID,
		transactionID
	}
}
