namespace IxtaVik
{
	public enum TzConstants
	{
		UNKNOWN_ID
	}
}
