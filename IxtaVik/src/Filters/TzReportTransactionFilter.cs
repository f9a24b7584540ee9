namespace IxtaVik
{
	[TzSetupTable(TzTable.ReportTransaction)]
	public enum TzReportTransactionFilter
	{
		[TzField("ReportTransactionID", TzFieldType.Integer1m)]
		ID,
		NewTransactionFID,
		OldTransactionFID,
		[TzField("ReportFID", TzFieldType.Guid)]
		ReportFID,
		reportFID = ReportFID,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		transactionFID = TransactionFID,
		TransactionID
	}
}
