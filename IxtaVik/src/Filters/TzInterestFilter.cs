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
		InterestTypeID,
		Name,
		// The interest's key, as the interest computation reads it (interestID) and the chart's lists (fid).
		[TzField("interestID", TzFieldType.Integer1m)]
		PKey,
		fid = PKey
	}
}
