namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilter, true)]
	public enum TzReportFilterFrnFilter
	{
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
