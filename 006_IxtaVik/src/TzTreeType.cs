namespace IxtaVik
{
	public enum TzTreeType
	{
		Account,
		Group,
		Result
	}
}
