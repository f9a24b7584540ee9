namespace IxtaVik
{
	[TzSetupTable(TzTable.BankConnectionSettings)]
	public enum TzBankConnectionSettingsFilter
	{
		Id,
		Client,
		ClientGUID,
		GUID,
		[TzField("name", TzFieldType.String)]
		name,
		Server
	}
}
