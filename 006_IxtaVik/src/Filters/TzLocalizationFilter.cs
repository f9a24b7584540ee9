namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization)]
	public enum TzLocalizationFilter
	{
		localizationID,
		ID = localizationID,
		FID,
		LangID,
		locLanguageFID,
		StringComment,
		StringContent,
		StringID,
		stringID = StringID,
		text,
		tooltip
	}
}
