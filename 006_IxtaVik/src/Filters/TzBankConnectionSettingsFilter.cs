namespace IxtaVik
{
	[TzSetupTable(TzTable.BankConnectionSettings)]
	public enum TzBankConnectionSettingsFilter
	{
		Id,
		Client,
		ClientGUID,
		GUID,
		name,
		Server
	}
}
