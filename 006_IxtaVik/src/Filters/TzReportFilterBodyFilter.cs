namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilterBody)]
	public enum TzReportFilterBodyFilter
	{
		[TzField("AccPeriodFID", TzFieldType.Integer1m)]
		AccPeriodFID,
		NumValueFID,
		[TzField("ReportFilterFID", TzFieldType.Integer1m)]
		ReportFilterFID
	}
}
