namespace IxtaVik
{
	/// <summary>
	/// A connection of the client to its bank (named, to a server): read, saved and deleted by its GUID
	/// (BankConnectionSettings), kept for the client the handlers compare as ClientGUID and Client with the
	/// client's ID.
	/// </summary>
	[TzSetupTable(TzTable.BankConnectionSettings)]
	public enum TzBankConnectionSettingsFilter
	{
		[TzField("BankConnectionSettingsID", TzFieldType.Guid)]
		GUID,
		Id = GUID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientGUID,
		Client = ClientGUID,
		[TzField("name", TzFieldType.String)]
		name,
		[TzField("Server", TzFieldType.String)]
		Server
	}
}
