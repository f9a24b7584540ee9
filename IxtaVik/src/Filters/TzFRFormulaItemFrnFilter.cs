namespace IxtaVik
{
	[TzSetupTable(TzTable.FRFormulaItem, true)]
	public enum TzFRFormulaItemFrnFilter
	{
		// The tree of the formula's item (0 when the item is gone).
		[TzReference("FormulaRepoFID", "IsNull(<?>, 0)", TzFRFormulaItemFilter.TreeViewPKey, TzFRTreeViewFilter.FRTreeFID)]
		FormulaRepoFID,
		TreeFID = FormulaRepoFID,
		tz_TreeFID = FormulaRepoFID,
		// The client of the item's tree (a client's copy takes its own items' formulas).
		[TzReference("ClientFID", TzFRFormulaItemFilter.TreeViewPKey, TzFRTreeViewFrnFilter.ClientFID)]
		ClientFID
	}
}
