namespace IxtaVik
{
	[TzSetupTable(TzTable.COADetail)]
	public enum TzCOADetailFilter
	{
		All
	}
}
