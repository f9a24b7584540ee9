namespace IxtaVik
{
	[TzSetupTable(TzTable.PayType)]
	public enum TzPayTypeFilter
	{
		PersonRoleFID
	}
}
