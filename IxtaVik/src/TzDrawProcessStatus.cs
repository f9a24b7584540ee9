namespace IxtaVik
{
	public enum TzDrawProcessStatus
	{
		NA
	}
}
