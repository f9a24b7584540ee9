namespace IxtaVik
{
	[TzSetupTable(TzTable.LiquidityGroupType, true)]
	public enum TzLiquidityGroupTypeFrnFilter
	{
		groupType,
		Name
	}
}
