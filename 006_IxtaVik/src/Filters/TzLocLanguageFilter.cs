namespace IxtaVik
{
	[TzSetupTable(TzTable.LocLanguage)]
	public enum TzLocLanguageFilter
	{
		locLanguageID,
		ID = locLanguageID,
		Language,
		LocLanguage_GUID,
		Name,
		name = Name,
		StringID,
		Version,
		version = Version
	}
}
