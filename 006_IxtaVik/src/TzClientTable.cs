namespace IxtaVik
{
	public enum TzClientTable
	{
		BaseName
	}
}
