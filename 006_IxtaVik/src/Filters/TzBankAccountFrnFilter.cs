namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount, true)]
	public enum TzBankAccountFrnFilter
	{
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
		IsUnknown
	}
}
