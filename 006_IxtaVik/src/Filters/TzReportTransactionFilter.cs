namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportTransaction)]
	public enum TzReportTransactionFilter
	{
		NewTransactionFID,
		OldTransactionFID,
		ReportFID,
		reportFID = ReportFID,
		TransactionFID,
		transactionFID = TransactionFID,
		TransactionID
	}
}
