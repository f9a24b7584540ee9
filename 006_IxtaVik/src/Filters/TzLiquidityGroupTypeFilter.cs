namespace IxtaVik
{
	[TzSetupTable(TzTable.LiquidityGroupType)]
	public enum TzLiquidityGroupTypeFilter
	{
		groupTypeFID,
		LiquidityGroupTypeID
	}
}
