namespace IxtaVik {
	///<summary>Links for the fields in the TZ_REPORT_STRING table.</summary>
	[TzSetupTable(TzTable.ReportString, true)]
	public enum TzReportStringFrnFilter {
		///<summary>REPORT_CLIENT_FID.</summary>
		[TzReference("reportClientFID", TzReportStringFilter.reportFID, TzReportFilter.clientFID)]
		reportClientFID,
		ReportCatFilter
	}
}
