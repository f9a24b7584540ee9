namespace IxtaVik
{
	public enum TzMID
	{
		TextPayablesStorage
	}
}
