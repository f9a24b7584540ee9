namespace IxtaVik
{
	[TzSetupTable(TzTable.FRFormulaItem, true)]
	public enum TzFRFormulaItemFrnFilter
	{
		FormulaRepoFID,
		TreeFID,
		tz_TreeFID
	}
}
