namespace IxtaVik
{
	[TzSetupTable(TzTable.BankAccount)]
	public enum TzBankAccountFilter
	{
		[TzField("BankAccountID", TzFieldType.Integer1m)]
		BankAccountID,
		ID = BankAccountID,
		IDFilter = BankAccountID,
		FID = BankAccountID,
		[TzField("accLocalNoteFID", TzFieldType.Integer1m)]
		accLocalNoteFID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accAccountFID = AccountFID,
		[TzField("AccountID", TzFieldType.Integer1m)]
		AccountID,
		[TzField("AccountNumber", TzFieldType.String)]
		AccountNumber,
		accountNum = AccountNumber,
		All,
		[TzField("BankFID", TzFieldType.Integer1m), TzJoin(TzBankFilter.ID)]
		BankFID,
		accBankFID = BankFID,
		BankID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ClientID = ClientFID,
		COAAccountTemplateID,
		Code,
		[TzField("CreditorIdentification", TzFieldType.String)]
		CreditorIdentification,
		[TzField("esrNum", TzFieldType.String)]
		esrNum,
		[TzField("expectedDirection", TzFieldType.Integer0)]
		expectedDirection,
		[TzField("GiroParticipantNumber", TzFieldType.String)]
		GiroParticipantNumber,
		[TzField("iban", TzFieldType.String)]
		iban,
		IBAN = iban,
		ElectronicCno = iban,
		accIBAN = iban,
		IsDeleted,
		[TzField("IsInactive", TzFieldType.False)]
		IsInactive,
		[TzField("name", TzFieldType.String)]
		name,
		[TzField("PostalAccountNumber", TzFieldType.String)]
		PostalAccountNumber
	}
}
