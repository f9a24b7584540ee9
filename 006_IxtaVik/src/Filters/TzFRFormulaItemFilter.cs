namespace IxtaVik
{
	[TzSetupTable(TzTable.FRFormulaItem)]
	public enum TzFRFormulaItemFilter
	{
		FormulaTreeFID,
		PKey,
		TreeViewPKey,
		[TzField("tz_FKTreeView", TzFieldType.Integer0)]
		tz_FKTreeView
	}
}
