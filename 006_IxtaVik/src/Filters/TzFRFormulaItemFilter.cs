namespace IxtaVik
{
	[TzSetupTable(TzTable.FRFormulaItem)]
	public enum TzFRFormulaItemFilter
	{
		FormulaTreeFID,
		PKey,
		TreeViewPKey,
		tz_FKTreeView
	}
}
