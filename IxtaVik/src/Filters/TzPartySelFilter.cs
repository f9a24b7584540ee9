namespace IxtaVik
{
	public enum TzPartySelFilter
	{
		All
	}
}
