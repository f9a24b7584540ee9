namespace IxtaVik
{
	[TzSetupTable(TzTable.Payment)]
	public enum TzPaymentFilter
	{
		PaymentID,
		paymentID = PaymentID,
		AccountFID,
		All,
		Amount,
		AmountClient,
		AmountLocalCurrency,
		BankAccountFID,
		[TzField("CashAccount", TzFieldType.Integer0)]
		CashAccount,
		CurrencyRate,
		DebtorCreditorFID,
		Empty,
		FCAmount,
		ForeignAmount,
		[TzField("ForeignCurrencyRate", TzFieldType.Decimal0)]
		ForeignCurrencyRate,
		[TzField("ItemAmount", TzFieldType.Decimal0)]
		ItemAmount,
		[TzField("ItemAmountForeignCurrency", TzFieldType.Decimal0)]
		ItemAmountForeignCurrency,
		MasterID,
		MoneyAmount,
		PartyComponentFID,
		PartyFID,
		Payment,
		PaymentOrderDetailID,
		PaymentRun,
		PaymentText,
		[TzField("PaymentTransactionType", TzFieldType.Integer0)]
		PaymentTransactionType,
		[TzField("PaymentTransactionTypeFID", TzFieldType.Integer1m)]
		PaymentTransactionTypeFID,
		[TzField("PaymentTransType", TzFieldType.Integer0)]
		PaymentTransType,
		PayMethodFID,
		[TzField("PersonID", TzFieldType.Integer1m)]
		PersonID,
		PersonRole,
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		PersonRoleFID,
		Pk0,
		[TzField("PostingPersonRole", TzFieldType.Integer0)]
		PostingPersonRole,
		PostingStock,
		Text,
		[TzField("ToFromType", TzFieldType.Integer0)]
		ToFromType,
		TransactionFID,
		transactionID,
		[TzField("TransactionType", TzFieldType.Integer0)]
		TransactionType
	}
}
