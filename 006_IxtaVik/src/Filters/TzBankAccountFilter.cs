namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount)]
	public enum TzBankAccountFilter
	{
		accAccountFID,
		accBankFID,
		accIBAN,
		accLocalNoteFID,
		AccountFID,
		AccountID,
		accountNum,
		AccountNumber,
		All,
		BankAccountID,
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
		ID,
		IDFilter,
		IsDeleted,
		IsInactive,
		name,
		PostalAccountNumber
	}
}
