namespace IxtaVik
{
	[TzSetupTable(TzTable.Language)]
	public enum TzLanguageFilter
	{
		[TzField("LanguageID", TzFieldType.Integer1m)]
		ID,
		[TzCoincedenceField]
		ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Instance = ClientFID,
		// The built-in language row (TzLanguageManager.DefaultRow) is keyed 1 by this name, as the country's by its CountryID.
		IsDefault = ID,
		[TzField("ISOCode", TzFieldType.String), TzCoincedenceField]
		ISOCode = ClientFID + 2,
		Language,
		LanguageCaption
	}
}
