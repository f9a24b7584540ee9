namespace IxtaVik
{
	[TzSetupTable(TzTable.LocLanguage)]
	public enum TzLocLanguageFilter
	{
		ID,
		Language,
		LocLanguage_GUID,
		locLanguageID,
		Name,
		name = Name,
		StringID,
		Version,
		version = Version
	}
}
