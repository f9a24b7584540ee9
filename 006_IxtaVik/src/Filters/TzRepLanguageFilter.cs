namespace IxtaVik
{
	[TzSetupTable(TzTable.RepLanguage)]
	public enum TzRepLanguageFilter
	{
		[TzField("repLanguageID", TzFieldType.Integer1m)]
		repLanguageID
	}
}
