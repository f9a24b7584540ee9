namespace IxtaVik
{
	[TzSetupTable(TzTable.MandaLink)]
	public enum TzMandaLinkFilter
	{
		ClientFID,
		CLIENTID,
		DocDate,
		Instance,
		LastDocDateCheck,
		LastModifyDateCheck,
		LastTransactionCreationDatetime,
		LastTransactionDate,
		ModifyDate
	}
}
