namespace IxtaVik
{
	public enum TzTreeType
	{
		// The stored types of the chart's items (TzTreeItemType): "Group type 2".
		Account = 1,
		Group = 2,
		Result = 6
	}
}
