namespace IxtaVik
{
	[TzSetupTable(TzTable.FRFormulaItem)]
	public enum TzFRFormulaItemFilter
	{
		FormulaTreeFID,
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		TreeViewPKey,
		[TzField("tz_FKTreeView", TzFieldType.Integer0)]
		tz_FKTreeView
	}
}
