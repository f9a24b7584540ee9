namespace IxtaVik
{
	public enum TzSpecialRecord
	{
		NotAssigned
	}
}
