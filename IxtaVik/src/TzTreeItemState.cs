namespace IxtaVik
{
	public enum TzTreeItemState
	{
		Exclude,
		Include,
		Remove
	}
}
