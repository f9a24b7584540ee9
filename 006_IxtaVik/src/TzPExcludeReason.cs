namespace IxtaVik
{
	public enum TzPExcludeReason
	{
		Visibility2
	}
}
