namespace IxtaVik
{
	[TzSetupTable(TzTable.Bank)]
	public enum TzBankFilter
	{
		BankCode,
		BankFID,
		bankFID = BankFID,
		BCNumber,
		BIC,
		BnkCode,
		bnkInvCountryFID,
		bnkPostNo,
		ClearingNumber,
		Client,
		ClientFID,
		ClientID,
		CltID,
		code,
		CustomerNo,
		Description,
		DirectoryEntry,
		ID,
		IDFilter,
		Label,
		Name,
		name = Name,
		Reference,
		RegularValueID,
		ShortName,
		SWIFTCode,
		Trainee
	}
}
