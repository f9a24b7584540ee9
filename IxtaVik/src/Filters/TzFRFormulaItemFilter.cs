namespace IxtaVik
{
	/// <summary>
	/// The formula of a financial report tree item: the item's key in FRTreeView (TreeViewPKey, the
	/// import's tz_FKTreeView, FixFRTreeView's FormulaTreeFID) and its formula text.
	/// </summary>
	[TzSetupTable(TzTable.FRFormulaItem)]
	public enum TzFRFormulaItemFilter
	{
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		[TzField("TreeViewPKey", TzFieldType.Integer1m)]
		TreeViewPKey,
		FormulaTreeFID = TreeViewPKey,
		tz_FKTreeView = TreeViewPKey,
		[TzField("Formula", TzFieldType.String)]
		Formula
	}
}
