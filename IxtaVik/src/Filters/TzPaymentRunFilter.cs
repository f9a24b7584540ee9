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
		Fk1 = PaymentRunID,
		Transaction = PaymentRunID,
		TransactionFID = PaymentRunID,
		transactionID = PaymentRunID,
		[TzField("BankAccountFID", TzFieldType.Integer1m)]
		BankAccountFID,
		// The payment saves the run's bank account (PreparePayment's retBankAccountFID) under its number.
		PaymentRunNumber = BankAccountFID,
		// The order detail of the run's payment (a run and its payment have one ID), by which the order's file reads the run.
		[TzReference("PaymentOrderDetailID", "(SELECT TOP 1 d.[PaymentOrderDetailID] FROM [PaymentOrderDetail] d WHERE d.[PaymentID] = <?>)", TzPaymentRunFilter.PaymentRunID, TzPaymentRunFilter.PaymentRunID)]
		PaymentOrderDetailID,
		Date,
		FID,
		HasForeignCurrency,
		HasValuta,
		IsCancled,
		IsDispatched,
		[TzField("IsFileCreated", TzFieldType.False)]
		IsFileCreated,
		[TzField("IsPrinted", TzFieldType.False)]
		IsPrinted,
		[TzField("IsSent", TzFieldType.False)]
		IsSent,
		NumberRangeFID,
		[TzField("PaymentMethod", TzFieldType.Integer1m)]
		PaymentMethod,
		PaymentRunDate,
		[TzField("SentDate", TzFieldType.DateTime)]
		SentDate
	}
}
