namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportTitle)]
	public enum TzReportTitleFilter
	{
		Empty,
		languageFID,
		[TzField("ReportFID", TzFieldType.Integer1m)]
		ReportFID
	}
}
