namespace IxtaVik
{
	public enum TzCOADetailFilter
	{
		All
	}
}
