namespace IxtaVik
{
	[TzSetupTable(TzTable.Report)]
	public enum TzReportFilter
	{
		[TzField("ReportID", TzFieldType.Guid)]
		ReportID,
		ID = ReportID,
		// The report a period's VAT form link names, as the saved VAT return selects it.
		fl_refID = ReportID,
		All,
		ClientFID,
		clientFID = ClientFID,
		Code,
		[TzField("FilterTypeFID", TzFieldType.Integer1m)]
		FilterTypeFID,
		fl_clientFId,
		fl_fiscalYearFId,
		ReportName,
		ReportTypeFID,
		[TzField("reportType", TzFieldType.Integer1m)]
		Type
	}
}
