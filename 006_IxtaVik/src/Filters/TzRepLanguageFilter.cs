namespace IxtaVik
{
	[TzSetupTable(TzTable.RepLanguage)]
	public enum TzRepLanguageFilter
	{
		repLanguageID
	}
}
