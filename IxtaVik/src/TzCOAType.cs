namespace IxtaVik
{
	public enum TzCOAType
	{
		ExternalParent
	}
}
