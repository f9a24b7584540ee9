namespace IxtaVik
{
	[TzSetupTable(TzTable.Bank)]
	public enum TzBankFilter
	{
		ID,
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
