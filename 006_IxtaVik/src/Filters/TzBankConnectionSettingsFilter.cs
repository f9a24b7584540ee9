namespace IxtaVik
{
	[TzSetupTable(TzTable.BankConnectionSettings)]
	public enum TzBankConnectionSettingsFilter
	{
		Client,
		ClientGUID,
		GUID,
		Id,
		name,
		Server
	}
}
