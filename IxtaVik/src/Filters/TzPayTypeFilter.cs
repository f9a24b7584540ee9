namespace IxtaVik
{
	[TzSetupTable(TzTable.PayType)]
	public enum TzPayTypeFilter
	{
		[TzField("PayTypeID", TzFieldType.Integer1m)]
		ID,
		PersonRoleFID
	}
}
