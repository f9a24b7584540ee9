namespace IxtaVik
{
	public enum TzMisTreeViewItemType
	{
		Group
	}
}
