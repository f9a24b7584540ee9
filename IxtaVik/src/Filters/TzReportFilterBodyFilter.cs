namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilterBody)]
	public enum TzReportFilterBodyFilter
	{
		[TzField("ReportFilterBodyID", TzFieldType.Integer1m)]
		ID,
		[TzField("AccPeriodFID", TzFieldType.Integer1m)]
		AccPeriodFID,
		NumValueFID,
		[TzField("ReportFilterFID", TzFieldType.Integer1m)]
		ReportFilterFID
	}
}
