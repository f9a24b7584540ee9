namespace IxtaVik
{
	public enum TzFRItemType
	{
		Group
	}
}
