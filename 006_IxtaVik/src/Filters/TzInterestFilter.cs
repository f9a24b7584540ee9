namespace IxtaVik
{
	[TzSetupTable(TzTable.Interest)]
	public enum TzInterestFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		descr,
		fid,
		InterestTypeID,
		Name,
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey
	}
}
