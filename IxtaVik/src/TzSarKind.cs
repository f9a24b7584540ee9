namespace IxtaVik
{
	public enum TzSarKind
	{
		Administration,
		Client,
		Undefined
	}
}
