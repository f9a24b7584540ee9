namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization, true)]
	public enum TzLocalizationFrnFilter
	{
		FIDLanguageString,
		LastEdit,
		StringComment,
		StringContent
	}
}
