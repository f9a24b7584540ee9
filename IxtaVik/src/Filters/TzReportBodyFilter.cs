namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportBody)]
	public enum TzReportBodyFilter
	{
		[TzField("reportBodyID", TzFieldType.Guid)]
		ReportBodyID
	}
}
