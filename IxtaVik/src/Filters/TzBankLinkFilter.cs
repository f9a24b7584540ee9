namespace IxtaVik
{
	[TzSetupTable(TzTable.BankLink)]
	public enum TzBankLinkFilter
	{
		// The link's key (the table's name with ID: the data layer takes it as key before a member Id).
		[TzField("BankLinkID", TzFieldType.Integer1m)]
		BankLinkID,
		Empty,
		[TzField("ReferenceData", TzFieldType.String)]
		ReferenceData,
		// SetBankLink and the bank postings' reader name the bank entry Id and the booking PostingFID.
		Id = ReferenceData,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		transactionFID = TransactionFID,
		PostingFID = TransactionFID,
		TransactionID = TransactionFID
	}
}
