namespace IxtaVik
{
	[TzSetupTable(TzTable.COA, true)]
	public enum TzCOAFrnFilter
	{
		[TzField("ParentID", TzFieldType.Integer1m)]
		ParentID
	}
}
