namespace IxtaVik
{
	[TzSetupTable(TzTable.DataViewReport)]
	public enum TzDataViewReportFilter
	{
		[TzField("DataViewReportID", TzFieldType.Integer1m)]
		ID,
		ClientFID,
		DataViewEnumFID,
		[TzField("ReportBodyFID", TzFieldType.Integer1m)]
		ReportBodyFID,
		UserFID
	}
}
