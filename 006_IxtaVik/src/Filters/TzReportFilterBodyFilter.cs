namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilterBody)]
	public enum TzReportFilterBodyFilter
	{
		AccPeriodFID,
		NumValueFID,
		ReportFilterFID
	}
}
