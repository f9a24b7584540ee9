/*
 * Marks the report transaction table's indirect fields: each attributed member names a field plus
 * the local key it follows, either transactionFID or reportFID, and the field it reaches through
 * that link.
 */
namespace IxtaVik {

	/// <summary>Links for the fields in the TZ_REPORT_TRANSACTION table.</summary>
	[TzSetupTable(TzTable.ReportTransaction, true)]
	public enum TzReportTransactionFrnFilter {
		///<summary>CLIENT_FID.</summary>
		[TzReference("clientFID", TzReportTransactionFilter.transactionFID, TzTransactionFrnFilter.clientFID)]
		clientFID,
		///<summary>FISCAL_YEAR_FID.</summary>
		[TzReference("fiscalYearFID", TzReportTransactionFilter.transactionFID, TzTransactionFilter.fiscalYearFID)]
		fiscalYearFID,
		///<summary>DOC_DATE.</summary>
		[TzReference("docDate", TzReportTransactionFilter.transactionFID, TzTransactionFilter.docDate)]
		docDate,
		///<summary>REP_LANGUAGE_FID.</summary>
		[TzReference("repLanguageFID", TzReportTransactionFilter.reportFID, TzReportFrnFilter.repLanguageFID)]
		repLanguageFID,
		/// <summary>
		/// The members from here on carry no TzReference and keep the implicit numbering, so
		/// AccPeriodReportFilter is 4 and ReportCatFilter is 7.
		/// </summary>
		AccPeriodReportFilter,
		ClientReportFilter,
		MandalinkDocDate,
		ReportCatFilter
	}
}
