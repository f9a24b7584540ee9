namespace IxtaVik
{
	[TzSetupTable(TzTable.Interest)]
	public enum TzInterestFilter
	{
		[TzField("ClientFID", TzFieldType.Integer1m)]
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
