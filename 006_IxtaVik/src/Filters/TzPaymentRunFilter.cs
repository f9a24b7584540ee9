namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun)]
	public enum TzPaymentRunFilter
	{
		[TzField("PaymentRunID", TzFieldType.Guid)]
		PaymentRunID,
		ID = PaymentRunID,
		// A run and its payment have one ID (ImportPaymentRun keys the run by the payment's): SavePayment writes it,
		// SetIsSent, SetFlag and the payment's deletion find the run by it as PaymentID, PaymentFID and Pk0.
		PaymentID = PaymentRunID,
		PaymentFID = PaymentRunID,
		Pk0 = PaymentRunID,
		[TzField("BankAccountFID", TzFieldType.Integer1m)]
		BankAccountFID,
		// The payment saves the run's bank account (PreparePayment's retBankAccountFID) under its number.
		PaymentRunNumber = BankAccountFID,
		// The order detail of the run's payment (a run and its payment have one ID), by which the order's file reads the run.
		[TzReference("PaymentOrderDetailID", "(SELECT TOP 1 d.[PaymentOrderDetailID] FROM [PaymentOrderDetail] d WHERE d.[PaymentID] = <?>)", TzPaymentRunFilter.PaymentRunID, TzPaymentRunFilter.PaymentRunID)]
		PaymentOrderDetailID,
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
