namespace IxtaVik
{
	[TzSetupTable(TzTable.DataViewReport)]
	public enum TzDataViewReportFilter
	{
		ClientFID,
		DataViewEnumFID,
		ReportBodyFID,
		UserFID
	}
}
