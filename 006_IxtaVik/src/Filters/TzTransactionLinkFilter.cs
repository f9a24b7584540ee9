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
		[TzField("FromTransactionID", TzFieldType.Guid)]
		FromTransactionID,
		[TzField("GuidTrLeft", TzFieldType.Guid)]
		GuidTrLeft,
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
		[TzField("ToTransactionID", TzFieldType.Guid)]
		ToTransactionID,
		// The links from a deleted transaction (OnAT.bllDeleteTransaction) to its reversals.
		TransactionFID = OriginTransactionFID,
		[TzField("TransactionGuid", TzFieldType.Guid)]
		TransactionGuid = 13
	}
}
