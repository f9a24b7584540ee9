namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportTitle)]
	public enum TzReportTitleFilter
	{
		Empty,
		languageFID,
		ReportFID
	}
}
