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
		ISOCode,
		Language,
		LanguageCaption
	}
}
