namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount, true)]
	public enum TzBankAccountFrnFilter
	{
		[TzField("accountCurrency", TzFieldType.String)]
		accountCurrency,
		AccountGroupNo,
		AccountTypeIsCashAccount,
		BankAccCount,
		BankCurrName,
		BankName,
		BankPersonFID,
		BankPersonName,
		CurrencyFID,
		GiroParticipantNumber,
		HBCIPublicKey,
		HBCITRXCountLast,
		HBCITRXCountTotal,
		[TzField("IsUnknown", TzFieldType.False)]
		IsUnknown
	}
}
