namespace IxtaVik
{
	public enum TzFieldBodyType
	{
		BodyTypeFilter
	}
}
