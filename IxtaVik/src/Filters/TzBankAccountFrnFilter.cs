namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount, true)]
	public enum TzBankAccountFrnFilter
	{
		// The currency of the bank account's ledger account, which a direct debit's invoices are to be in (CreateOrderRecord, pain.008).
		[TzField("accountCurrency", TzFieldType.String)]
		[TzReference("accountCurrency", TzBankAccountFilter.AccountFID, TzAccountFrnFilter.CurrencyCode)]
		accountCurrency,
		AccountGroupNo,
		AccountTypeIsCashAccount,
		BankAccCount,
		BankCurrName,
		BankName,
		BankPersonFID,
		BankPersonName,
		// The currency of the bank account's ledger account (ParseESR credits the slips' invoices of it).
		[TzReference("currencyFID", TzBankAccountFilter.AccountFID, TzAccountFilter.CurrencyFID)]
		CurrencyFID,
		GiroParticipantNumber,
		HBCIPublicKey,
		HBCITRXCountLast,
		HBCITRXCountTotal,
		[TzField("IsUnknown", TzFieldType.False)]
		IsUnknown
	}
}
