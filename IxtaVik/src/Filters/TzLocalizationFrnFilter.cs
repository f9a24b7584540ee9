namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization, true)]
	public enum TzLocalizationFrnFilter
	{
		[TzReference("FIDLanguageString", TzLocalizationFilter.locLanguageFID, TzLocLanguageFilter.Name)]
		FIDLanguageString,
		LastEdit,
		StringComment,
		StringContent
	}
}
