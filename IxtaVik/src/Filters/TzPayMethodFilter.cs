namespace IxtaVik
{
	[TzSetupTable(TzTable.PayMethod)]
	public enum TzPayMethodFilter
	{
		[TzField("PayMethodID", TzFieldType.Integer1m)]
		PayMethodID,
		ID = PayMethodID,
		ceFID = PayMethodID,
		PayMethodFID = PayMethodID,
		payMethodFID = PayMethodID,
		[TzField("AccID", TzFieldType.Integer1m)]
		AccID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountFID = AccountFID,
		ceAccountFID = AccountFID,
		accountNum,
		[TzField("BankAc", TzFieldType.String)]
		BankAc,
		[TzField("bankAccountFID", TzFieldType.Integer1m), TzJoin(TzBankAccountFilter.ID)]
		bankAccountFID,
		[TzField("BankAcID", TzFieldType.Integer1m)]
		BankAcID,
		// The pay method's bank, as the payment order's record (CreateOrderRecord) reads it.
		[TzField("bankFID", TzFieldType.Integer1m), TzJoin(TzBankFilter.ID)]
		bankFID,
		BankID = bankFID,
		[TzField("CashbookType", TzFieldType.Integer0)]
		CashbookType,
		Code,
		[TzField("dateOfSigning", TzFieldType.SqlDateMin)]
		dateOfSigning,
		Empty,
		[TzField("IBAN", TzFieldType.String)]
		IBAN,
		[TzField("mandanteID", TzFieldType.Integer1m)]
		mandanteID,
		name,
		ceName = name,
		[TzField("ParticipantNum", TzFieldType.String)]
		ParticipantNum,
		[TzField("PartyFID", TzFieldType.Integer1m), TzJoin(TzPartyFilter.ID, TzRemoveConstraint.Auto)]
		PartyFID,
		PartyID = PartyFID,
		cePartyFID = PartyFID,
		PaTp,
		PayDChB,
		PayKey,
		[TzField("PaymentMethodID", TzFieldType.Integer1m)]
		PaymentMethodID,
		PayRole,
		Payslip,
		payslipCode,
		[TzField("payTypeFID", TzFieldType.Integer1m)]
		payTypeFID,
		ceEROBlackindex = payTypeFID,
		Person,
		[TzField("PersonFID", TzFieldType.Integer1m)]
		PersonFID,
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		PersonRoleFID,
		cePersonRoleFID = PersonRoleFID,
		// The role a party's pay method belongs to (GetPartyPayslips, the debtor's and creditor's deletion).
		BelongsTo = PersonRoleFID,
		Position,
		[TzField("RoleFID", TzFieldType.Integer1m)]
		RoleFID,
		Secure,
		Type,
		[TzField("tz_ClientFID", TzFieldType.Integer1m)]
		tz_ClientFID,
		tz_Kind
	}
}
