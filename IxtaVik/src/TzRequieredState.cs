namespace IxtaVik
{
	public enum TzRequieredState
	{
		both,
		optional,
		requiered
	}
}
