namespace IxtaVik
{
	[TzSetupTable(TzTable.LocTreeItem, true)]
	public enum TzLocTreeItemFrnFilter
	{
		Depth
	}
}
