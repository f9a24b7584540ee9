namespace IxtaVik
{
	[TzSetupTable(TzTable.Language)]
	public enum TzLanguageFilter
	{
		[TzField("LanguageID", TzFieldType.Integer1m)]
		ID,
		Client,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		Instance,
		IsDefault,
		[TzField("ISOCode", TzFieldType.String)]
		ISOCode,
		Language,
		LanguageCaption
	}
}
