namespace IxtaVik
{
	[TzSetupTable(TzTable.Interest)]
	public enum TzInterestFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		descr,
		fid,
		InterestTypeID,
		Name,
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey
	}
}
