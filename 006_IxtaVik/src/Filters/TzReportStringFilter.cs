namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportString)]
	public enum TzReportStringFilter
	{
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ReportCatFID,
		[TzField("ReportFID", TzFieldType.Guid)]
		ReportFID,
		reportFID = ReportFID
	}
}
