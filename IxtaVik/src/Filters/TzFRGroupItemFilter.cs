namespace IxtaVik
{
	/// <summary>
	/// A financial report tree's group item: the item's key in FRTreeView (TreeViewPKey, the import's
	/// tz_FKTreeView) and whether the group is a separator.
	/// </summary>
	[TzSetupTable(TzTable.FRGroupItem)]
	public enum TzFRGroupItemFilter
	{
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		[TzField("Separator", TzFieldType.False)]
		Separator,
		[TzField("TreeViewPKey", TzFieldType.Integer1m)]
		TreeViewPKey,
		tz_FKTreeView = TreeViewPKey
	}
}
