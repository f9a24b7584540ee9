namespace IxtaVik {
	///<summary>Links for the fields in the TZ_REPORT_TITLE table.</summary>
	[TzSetupTable(TzTable.ReportTitle, true)]
	public enum TzReportTitleFrnFilter {
		///<summary>CLIENT_FID.</summary>
		[TzReference("clientFID", TzReportTitleFilter.languageFID, TzLanguageFilter.clientFID)]
		clientFID,
		Empty,
		ClientFID = clientFID
	}
}
