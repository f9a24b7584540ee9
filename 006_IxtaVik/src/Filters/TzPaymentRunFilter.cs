namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun)]
	public enum TzPaymentRunFilter
	{
		PaymentRunID,
		ID = PaymentRunID,
		// A run and its payment have one ID (ImportPaymentRun keys the run by the payment's): SavePayment writes it,
		// SetIsSent, SetFlag and the payment's deletion find the run by it as PaymentID, PaymentFID and Pk0.
		PaymentID = PaymentRunID,
		PaymentFID = PaymentRunID,
		Pk0 = PaymentRunID,
		// The run of an order detail's payment (the detail has the payment's ID).
		PaymentOrderDetailID = PaymentRunID,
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
		[TzField("PaymentMethod", TzFieldType.Integer1m)]
		PaymentMethod,
		PaymentRunDate,
		SentDate,
		Transaction,
		TransactionFID,
		transactionID
	}
}
