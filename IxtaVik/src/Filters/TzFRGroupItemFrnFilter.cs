namespace IxtaVik
{
	[TzSetupTable(TzTable.FRGroupItem, true)]
	public enum TzFRGroupItemFrnFilter
	{
		// The client of the group's item's tree (a client's copy takes its own items' groups).
		[TzReference("ClientFID", TzFRGroupItemFilter.TreeViewPKey, TzFRTreeViewFrnFilter.ClientFID)]
		ClientFID
	}
}
