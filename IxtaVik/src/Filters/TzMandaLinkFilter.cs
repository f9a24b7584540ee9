namespace IxtaVik
{
	[TzSetupTable(TzTable.MandaLink)]
	public enum TzMandaLinkFilter
	{
		[TzField("MandaLinkID", TzFieldType.Integer1m)]
		ID,
		ClientFID,
		CLIENTID,
		[TzField("DocDate", TzFieldType.Date)]
		DocDate,
		Instance,
		LastDocDateCheck,
		LastModifyDateCheck,
		[TzField("LastTransactionCreationDatetime", TzFieldType.DateTime)]
		LastTransactionCreationDatetime,
		[TzField("LastTransactionDate", TzFieldType.Date)]
		LastTransactionDate,
		[TzField("ModifyDate", TzFieldType.DateTime)]
		ModifyDate
	}
}
