namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportString)]
	public enum TzReportStringFilter
	{
		[TzField("ReportStringID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ReportCatFID,
		[TzField("ReportFID", TzFieldType.Guid)]
		ReportFID,
		reportFID = ReportFID
	}
}
