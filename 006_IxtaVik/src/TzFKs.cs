namespace IxtaVik
{
	public enum TzFKs
	{
		None
	}
}
