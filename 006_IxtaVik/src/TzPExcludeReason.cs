namespace IxtaVik
{
	public enum TzPExcludeReason
	{
		// 0: the posting is not excluded.
		Visibility2 = 2
	}
}
