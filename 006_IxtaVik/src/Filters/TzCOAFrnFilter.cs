namespace IxtaVik
{
	[TzSetupTable(TzTable.COA, true)]
	public enum TzCOAFrnFilter
	{
		ParentID
	}
}
