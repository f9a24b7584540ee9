namespace IxtaVik
{
	[TzSetupTable(TzTable.Report)]
	public enum TzReportFilter
	{
		All,
		ClientFID,
		clientFID = ClientFID,
		Code,
		FilterTypeFID,
		fl_clientFId,
		fl_fiscalYearFId,
		fl_refID,
		ID,
		ReportID,
		ReportName,
		ReportTypeFID,
		Type
	}
}
