namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilter)]
	public enum TzReportFilterFilter
	{
		ReportFilterID,
		ID = ReportFilterID,
		ClientFID,
		CreationDate,
		FID,
		IsBaseFilter,
		LedgerFID,
		[TzField("ReportFID", TzFieldType.Guid)]
		ReportFID
	}
}
