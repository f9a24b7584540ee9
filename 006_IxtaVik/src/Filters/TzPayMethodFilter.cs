namespace IxtaVik
{
	[TzSetupTable(TzTable.PayMethod)]
	public enum TzPayMethodFilter
	{
		PayMethodID,
		ID = PayMethodID,
		AccID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountFID = AccountFID,
		accountNum,
		[TzField("BankAc", TzFieldType.String)]
		BankAc,
		bankAccountFID,
		BankAcID,
		BankID,
		BelongsTo,
		[TzField("CashbookType", TzFieldType.Integer0)]
		CashbookType,
		[TzField("ceAccountFID", TzFieldType.Integer1m)]
		ceAccountFID,
		ceEROBlackindex,
		ceFID,
		ceName,
		[TzField("cePartyFID", TzFieldType.Integer1m)]
		cePartyFID,
		[TzField("cePersonRoleFID", TzFieldType.Integer1m)]
		cePersonRoleFID,
		Code,
		dateOfSigning,
		Empty,
		[TzField("IBAN", TzFieldType.String)]
		IBAN,
		mandanteID,
		name,
		[TzField("ParticipantNum", TzFieldType.String)]
		ParticipantNum,
		PartyFID,
		PartyID,
		PaTp,
		PayDChB,
		PayKey,
		PaymentMethodID,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		payMethodFID = PayMethodFID,
		PayRole,
		Payslip,
		payslipCode,
		payTypeFID,
		Person,
		PersonFID,
		PersonRoleFID,
		Position,
		RoleFID,
		Secure,
		Type,
		tz_ClientFID,
		tz_Kind
	}
}
