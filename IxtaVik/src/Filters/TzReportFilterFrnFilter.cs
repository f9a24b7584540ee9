namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilter, true)]
	public enum TzReportFilterFrnFilter
	{
		[TzField("AccPeriodFID", TzFieldType.Integer1m)]
		AccPeriodFID,
		BodyFilter,
		BodyFilterBodyType,
		CreationDate,
		FilterTableID,
		FilterTypeFID,
		FiscalYearFID,
		FiscalYearID,
		FolderID,
		MandalinkDocDate,
		NumValueFID,
		ReportCatFID,
		ReportType,
		TemplateFID
	}
}
