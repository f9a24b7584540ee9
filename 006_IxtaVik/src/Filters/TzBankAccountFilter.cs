namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount)]
	public enum TzBankAccountFilter
	{
		BankAccountID,
		ID = BankAccountID,
		accAccountFID,
		accBankFID,
		accIBAN,
		accLocalNoteFID,
		AccountFID,
		AccountID,
		accountNum,
		AccountNumber,
		All,
		BankFID,
		BankID,
		ClientFID,
		ClientID,
		COAAccountTemplateID,
		Code,
		CreditorIdentification,
		ElectronicCno,
		esrNum,
		expectedDirection,
		FID,
		GiroParticipantNumber,
		iban,
		IBAN = iban,
		IDFilter,
		IsDeleted,
		IsInactive,
		name,
		PostalAccountNumber
	}
}
