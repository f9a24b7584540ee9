namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportFilter)]
	public enum TzReportFilterFilter
	{
		ClientFID,
		CreationDate,
		FID,
		ID,
		IsBaseFilter,
		LedgerFID,
		ReportFID,
		ReportFilterID
	}
}
