namespace IxtaVik
{
	[TzSetupTable(TzTable.Bank)]
	public enum TzBankFilter
	{
		[TzField("ID", TzFieldType.Integer1m)]
		ID,
		IDFilter = ID,
		// A bank account's and a pay method's bank (BankFID) is the bank's key.
		BankFID = ID,
		bankFID = ID,
		BankCode,
		[TzField("BCNumber", TzFieldType.String)]
		BCNumber,
		BIC,
		BnkCode,
		[TzField("bnkInvCountryFID", TzFieldType.Integer1m)]
		bnkInvCountryFID,
		[TzField("bnkPostNo", TzFieldType.String)]
		bnkPostNo,
		ClearingNumber,
		Client,
		ClientFID,
		// The bank's client, as the bank report names it.
		ClientID = ClientFID,
		CltID,
		[TzField("code", TzFieldType.String)]
		code,
		// The bank's address (a payment order's record writes it).
		[TzField("zipCode", TzFieldType.String)]
		zipCode,
		[TzField("city", TzFieldType.String)]
		city,
		[TzField("address", TzFieldType.String)]
		address,
		[TzField("postAddress", TzFieldType.String)]
		postAddress,
		CustomerNo,
		Description,
		[TzField("DirectoryEntry", TzFieldType.String)]
		DirectoryEntry,
		Label,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		Reference,
		RegularValueID,
		ShortName,
		SWIFTCode,
		Trainee
	}
}
