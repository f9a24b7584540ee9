namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTreeView, true)]
	public enum TzFRTreeViewFrnFilter
	{
		AccAreaFID,
		// The client of the item's tree.
		[TzReference("ClientFID", TzFRTreeViewFilter.FRTreeFID, TzFRTreeFilter.ClientFID)]
		ClientFID,
		COAFID,
		// The item's formula, kept in FRFormulaItem (the report reads it as Script).
		[TzField("Formula", TzFieldType.String)]
		[TzReference("Formula", "(SELECT TOP 1 f.[Formula] FROM [FRFormulaItem] f WHERE f.[TreeViewPKey] = <?>)", TzFRTreeViewFilter.FRTreeViewID, TzFRTreeViewFilter.FRTreeViewID)]
		Formula,
		Script = Formula,
		[TzReference("FRTreeName", TzFRTreeViewFilter.FRTreeFID, TzFRTreeFilter.Name)]
		FRTreeName,
		// The item's value (GetFRFormula): a formula's, or the total of a group's items.
		[TzField("Result", TzFieldType.Decimal0)]
		Result,
		// A group shown as a separator, kept in its FRGroupItem row (false without one).
		[TzField("Separator", TzFieldType.False)]
		[TzReference("Separator", "CAST(IsNull((SELECT TOP 1 g.[Separator] FROM [FRGroupItem] g WHERE g.[TreeViewPKey] = <?>), 0) AS bit)", TzFRTreeViewFilter.FRTreeViewID, TzFRTreeViewFilter.FRTreeViewID)]
		Separator,
		[TzField("ValF", TzFieldType.Decimal0)]
		ValF
	}
}
