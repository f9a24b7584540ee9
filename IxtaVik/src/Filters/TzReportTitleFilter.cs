namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportTitle)]
	public enum TzReportTitleFilter
	{
		[TzField("ReportTitleID", TzFieldType.Integer1m)]
		ID,
		Empty,
		languageFID,
		[TzField("ReportFID", TzFieldType.Integer1m)]
		ReportFID
	}
}
