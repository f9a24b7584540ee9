namespace IxtaVik
{
	[TzSetupTable(TzTable.TransactionLink)]
	public enum TzTransactionLinkFilter
	{
		// The link's key is a Guid, as the import reads it (TzTransactionManager: tlRow.Guid).
		[TzField("TransactionLinkID", TzFieldType.Guid)]
		ID,
		All,
		FromTransactionFID,
		// The delete (OnAT.DeleteTransactionByID) reads a link from its origin to its linked transaction.
		FromTransactionID = OriginTransactionFID,
		[TzField("GuidTrLeft", TzFieldType.Guid)]
		GuidTrLeft = 4,
		[TzField("GuidTrRight", TzFieldType.Guid)]
		GuidTrRight,
		[TzField("LinkedTransactionFID", TzFieldType.Guid)]
		LinkedTransactionFID,
		linkTransactionFID = LinkedTransactionFID,
		// A reversal's link (OnAT.bllReverseTransaction): the booking reversed (Fkey_Transaction) and its reversal.
		ReversedTransaction = LinkedTransactionFID,
		linkID,
		[TzField("LinkTransactionGuid", TzFieldType.Guid)]
		LinkTransactionGuid,
		[TzField("OriginTransactionFID", TzFieldType.Guid)]
		OriginTransactionFID,
		originTransactionFID = OriginTransactionFID,
		Fkey_Transaction = OriginTransactionFID,
		ToTransactionFID,
		ToTransactionID = LinkedTransactionFID,
		// The links from a deleted transaction (OnAT.bllDeleteTransaction) to its reversals.
		TransactionFID = OriginTransactionFID,
		[TzField("TransactionGuid", TzFieldType.Guid)]
		TransactionGuid = 13
	}
}
