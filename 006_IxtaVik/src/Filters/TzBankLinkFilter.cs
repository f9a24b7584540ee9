namespace IxtaVik
{
	[TzSetupTable(TzTable.BankLink)]
	public enum TzBankLinkFilter
	{
		Empty,
		Id,
		PostingFID,
		ReferenceData,
		TransactionFID,
		transactionFID = TransactionFID,
		TransactionID
	}
}
