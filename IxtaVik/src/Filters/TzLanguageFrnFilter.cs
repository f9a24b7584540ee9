namespace IxtaVik
{
	[TzSetupTable(TzTable.Language, true)]
	public enum TzLanguageFrnFilter
	{
		ISOCode,
		LanguageCode
	}
}
