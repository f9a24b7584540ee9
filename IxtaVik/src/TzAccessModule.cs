namespace IxtaVik
{
	public enum TzAccessModule
	{
		Administration,
		Undefined
	}
}
