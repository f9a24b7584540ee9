namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportString)]
	public enum TzReportStringFilter
	{
		ClientFID,
		ReportCatFID,
		ReportFID,
		reportFID = ReportFID
	}
}
