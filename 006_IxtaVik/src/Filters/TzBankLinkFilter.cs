namespace IxtaVik
{
	[TzSetupTable(TzTable.BankLink)]
	public enum TzBankLinkFilter
	{
		Id,
		Empty,
		PostingFID,
		ReferenceData,
		TransactionFID,
		transactionFID = TransactionFID,
		TransactionID
	}
}
