namespace IxtaVik
{
	public enum TzTableParam
	{
		AttributCheck
	}
}
