namespace IxtaVik
{
	[TzSetupTable(TzTable.DataViewReport)]
	public enum TzDataViewReportFilter
	{
		ClientFID,
		DataViewEnumFID,
		[TzField("ReportBodyFID", TzFieldType.Integer1m)]
		ReportBodyFID,
		UserFID
	}
}
