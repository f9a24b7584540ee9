namespace IxtaVik
{
	public enum TzFRTreeViewDataView
	{
		FRTreeFID
	}
}
