namespace IxtaVik
{
	[TzSetupTable(TzTable.Depreciation)]
	public enum TzDepreciationFilter
	{
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		Company_FID,
		DepreciationNumber,
		DepreciationTypeID,
		descr,
		fid,
		Name,
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		shortName
	}
}
