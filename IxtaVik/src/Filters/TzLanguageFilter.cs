namespace IxtaVik
{
	[TzSetupTable(TzTable.Language)]
	public enum TzLanguageFilter
	{
		[TzField("LanguageID", TzFieldType.Integer1m)]
		ID,
		// An import finds a language the client has by its client and ISO code (a copy of another client's defaults).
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
