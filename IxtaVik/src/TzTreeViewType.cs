namespace IxtaVik
{
	public enum TzTreeViewType
	{
		Account
	}
}
