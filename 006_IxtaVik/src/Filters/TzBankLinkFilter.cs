namespace IxtaVik
{
	[TzSetupTable(TzTable.BankLink)]
	public enum TzBankLinkFilter
	{
		Id,
		Empty,
		PostingFID,
		[TzField("ReferenceData", TzFieldType.String)]
		ReferenceData,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		transactionFID = TransactionFID,
		TransactionID
	}
}
