namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount)]
	public enum TzBankAccountFilter
	{
		BankAccountID,
		ID = BankAccountID,
		[TzField("accAccountFID", TzFieldType.Integer1m)]
		accAccountFID,
		[TzField("accBankFID", TzFieldType.Integer1m)]
		accBankFID,
		[TzField("accIBAN", TzFieldType.String)]
		accIBAN,
		[TzField("accLocalNoteFID", TzFieldType.Integer1m)]
		accLocalNoteFID,
		AccountFID,
		[TzField("AccountID", TzFieldType.Integer1m)]
		AccountID,
		[TzField("accountNum", TzFieldType.String)]
		accountNum,
		[TzField("AccountNumber", TzFieldType.String)]
		AccountNumber,
		All,
		[TzField("BankFID", TzFieldType.Integer1m)]
		BankFID,
		BankID,
		ClientFID,
		ClientID,
		COAAccountTemplateID,
		Code,
		[TzField("CreditorIdentification", TzFieldType.String)]
		CreditorIdentification,
		[TzField("ElectronicCno", TzFieldType.String)]
		ElectronicCno,
		[TzField("esrNum", TzFieldType.String)]
		esrNum,
		[TzField("expectedDirection", TzFieldType.Integer0)]
		expectedDirection,
		FID,
		[TzField("GiroParticipantNumber", TzFieldType.String)]
		GiroParticipantNumber,
		[TzField("iban", TzFieldType.String)]
		iban,
		IBAN = iban,
		IDFilter,
		IsDeleted,
		[TzField("IsInactive", TzFieldType.False)]
		IsInactive,
		[TzField("name", TzFieldType.String)]
		name,
		[TzField("PostalAccountNumber", TzFieldType.String)]
		PostalAccountNumber
	}
}
