namespace IxtaVik
{
	[TzSetupTable(TzTable.Report, true)]
	public enum TzReportFrnFilter
	{
		Empty,
		Language,
		LanguageFID,
		LanguageFId = LanguageFID,
		LanguageID,
		repLanguageFID,
		ReportName
	}
}
