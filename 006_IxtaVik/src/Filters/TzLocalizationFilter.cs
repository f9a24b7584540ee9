namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization)]
	public enum TzLocalizationFilter
	{
		FID,
		ID,
		LangID,
		localizationID,
		locLanguageFID,
		StringComment,
		StringContent,
		StringID,
		stringID = StringID,
		text,
		tooltip
	}
}
