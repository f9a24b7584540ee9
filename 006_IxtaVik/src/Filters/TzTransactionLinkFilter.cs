namespace IxtaVik
{
	[TzSetupTable(TzTable.TransactionLink)]
	public enum TzTransactionLinkFilter
	{
		[TzField("TransactionLinkID", TzFieldType.Integer1m)]
		ID,
		All,
		Fkey_Transaction,
		FromTransactionFID,
		[TzField("FromTransactionID", TzFieldType.Guid)]
		FromTransactionID,
		[TzField("GuidTrLeft", TzFieldType.Guid)]
		GuidTrLeft,
		[TzField("GuidTrRight", TzFieldType.Guid)]
		GuidTrRight,
		[TzField("LinkedTransactionFID", TzFieldType.Guid)]
		LinkedTransactionFID,
		linkID,
		[TzField("linkTransactionFID", TzFieldType.Guid)]
		linkTransactionFID,
		[TzField("LinkTransactionGuid", TzFieldType.Guid)]
		LinkTransactionGuid,
		[TzField("OriginTransactionFID", TzFieldType.Guid)]
		OriginTransactionFID,
		originTransactionFID = OriginTransactionFID,
		ReversedTransaction,
		ToTransactionFID,
		[TzField("ToTransactionID", TzFieldType.Guid)]
		ToTransactionID,
		TransactionFID,
		[TzField("TransactionGuid", TzFieldType.Guid)]
		TransactionGuid
	}
}
