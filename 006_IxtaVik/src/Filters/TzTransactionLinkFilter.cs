namespace IxtaVik
{
	[TzSetupTable(TzTable.TransactionLink)]
	public enum TzTransactionLinkFilter
	{
		All,
		Fkey_Transaction,
		FromTransactionFID,
		FromTransactionID,
		GuidTrLeft,
		GuidTrRight,
		LinkedTransactionFID,
		linkID,
		linkTransactionFID,
		LinkTransactionGuid,
		OriginTransactionFID,
		originTransactionFID = OriginTransactionFID,
		ReversedTransaction,
		ToTransactionFID,
		ToTransactionID,
		TransactionFID,
		TransactionGuid
	}
}
