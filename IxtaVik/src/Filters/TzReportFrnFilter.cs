namespace IxtaVik
{
	[TzSetupTable(TzTable.Report, true)]
	public enum TzReportFrnFilter
	{
		Empty,
		Language,
		// The report's language: the reports have none (-1), as the session's report language is.
		[TzField("LanguageFID", TzFieldType.Integer1m)]
		LanguageFID,
		LanguageFId = LanguageFID,
		LanguageID,
		repLanguageFID,
		ReportName
	}
}
