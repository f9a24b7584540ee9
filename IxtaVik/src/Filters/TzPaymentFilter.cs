namespace IxtaVik
{
	[TzSetupTable(TzTable.Payment)]
	public enum TzPaymentFilter
	{
		[TzField("PaymentID", TzFieldType.Guid)]
		PaymentID,
		paymentID = PaymentID,
		MasterID = PaymentID,
		// The advice's chosen payment (paymentFID).
		Payment = PaymentID,
		TransactionFID = PaymentID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		// The order detail of the payment (the detail holds its payment, SavePaymentOrder; the order's import keys
		// the detail anew), by which the order's file reads the payment.
		[TzReference("PaymentOrderDetailID", "(SELECT TOP 1 d.[PaymentOrderDetailID] FROM [PaymentOrderDetail] d WHERE d.[PaymentID] = <?>)", TzPaymentFilter.PaymentID, TzPaymentFilter.PaymentID)]
		PaymentOrderDetailID,
		All,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		// The payment's amounts under the names the transaction's import of a payment reads (ImportPayment).
		ItemAmount = Amount,
		[TzField("AmountClient", TzFieldType.Decimal0)]
		AmountClient,
		[TzField("AmountLocalCurrency", TzFieldType.Decimal0)]
		AmountLocalCurrency,
		[TzField("BankAccountFID", TzFieldType.Integer1m)]
		BankAccountFID,
		CashAccount = BankAccountFID,
		[TzField("CurrencyRate", TzFieldType.Decimal0)]
		CurrencyRate,
		// The party of the invoices GeneratePayment pays (-1: several parties), as SavePayment reads the payment's party.
		DebtorCreditorFID = PartyFID,
		Empty = CurrencyRate + 2,
		[TzField("FCAmount", TzFieldType.Decimal0)]
		FCAmount,
		ItemAmountForeignCurrency = FCAmount,
		[TzField("ForeignAmount", TzFieldType.Decimal0)]
		ForeignAmount,
		[TzField("ForeignCurrencyRate", TzFieldType.Decimal0)]
		ForeignCurrencyRate,
		[TzField("MoneyAmount", TzFieldType.Decimal0)]
		MoneyAmount,
		[TzField("PartyComponentFID", TzFieldType.Integer1m)]
		PartyComponentFID,
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		PaymentRun,
		PaymentText,
		[TzField("PaymentTransactionTypeFID", TzFieldType.Integer1m)]
		PaymentTransactionTypeFID,
		PaymentTransactionType = PaymentTransactionTypeFID,
		// The payment's type, by which the payment reports list their payments (and the journal's number range reads it).
		TransactionType = PaymentTransactionTypeFID,
		[TzField("PaymentTransType", TzFieldType.Integer0)]
		PaymentTransType,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		[TzField("PersonID", TzFieldType.Integer1m)]
		PersonID,
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		PersonRoleFID,
		// The payment's role, by which the payment reports list their payments.
		PersonRole = PersonRoleFID,
		ToFromType = PersonRoleFID,
		// The role the order's payments are listed and prepared by (GetPaymentOrderPayments, SavePaymentOrder).
		PostingPersonRole = PersonRoleFID,
		Pk0,
		PostingStock,
		Text,
		[TzField("transactionID", TzFieldType.Integer1m)]
		transactionID
	}
}
