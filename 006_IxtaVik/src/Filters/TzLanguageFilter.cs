namespace IxtaVik
{
	[TzSetupTable(TzTable.Language)]
	public enum TzLanguageFilter
	{
		[TzField("LanguageID", TzFieldType.Integer1m)]
		ID,
		ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Instance = ClientFID,
		IsDefault,
		[TzField("ISOCode", TzFieldType.String)]
		ISOCode,
		Language,
		LanguageCaption
	}
}
