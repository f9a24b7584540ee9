namespace IxtaVik
{
	[TzSetupTable(TzTable.LocLanguage)]
	public enum TzLocLanguageFilter
	{
		locLanguageID,
		ID = locLanguageID,
		[TzField("Language", TzFieldType.String)]
		Language,
		LocLanguage_GUID,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		StringID,
		[TzField("Version", TzFieldType.String)]
		Version,
		version = Version
	}
}
