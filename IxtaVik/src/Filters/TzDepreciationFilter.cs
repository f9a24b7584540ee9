namespace IxtaVik
{
	[TzSetupTable(TzTable.Depreciation)]
	public enum TzDepreciationFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		// The depreciation table selects the client's groups by Company_FID.
		Company_FID = ClientFID,
		DepreciationNumber,
		DepreciationTypeID,
		descr,
		Name,
		// The group's key, as the depreciation table reads it (depreciationID) and the chart's lists (fid).
		[TzField("depreciationID", TzFieldType.Integer1m)]
		PKey,
		fid = PKey,
		shortName
	}
}
