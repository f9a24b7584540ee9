namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilterBody, true)]
	public enum TzReportFilterBodyFrnFilter
	{
		ClientFID,
		FilterTypeFID,
		MandalinkDocDate,
		ReportCatFID
	}
}
