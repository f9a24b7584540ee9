namespace IxtaVik
{
	[TzSetupTable(TzTable.LiquidityGroupType)]
	public enum TzLiquidityGroupTypeFilter
	{
		LiquidityGroupTypeID,
		groupTypeFID
	}
}
