namespace IxtaVik
{
	[TzSetupTable(TzTable.Report)]
	public enum TzReportFilter
	{
		[TzField("ReportID", TzFieldType.Guid)]
		ReportID,
		ID = ReportID,
		All,
		ClientFID,
		clientFID = ClientFID,
		Code,
		[TzField("FilterTypeFID", TzFieldType.Integer1m)]
		FilterTypeFID,
		fl_clientFId,
		fl_fiscalYearFId,
		fl_refID,
		ReportName,
		ReportTypeFID,
		[TzField("reportType", TzFieldType.Integer1m)]
		Type
	}
}
