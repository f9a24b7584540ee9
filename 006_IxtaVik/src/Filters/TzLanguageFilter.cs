namespace IxtaVik
{
	[TzSetupTable(TzTable.Language)]
	public enum TzLanguageFilter
	{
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
