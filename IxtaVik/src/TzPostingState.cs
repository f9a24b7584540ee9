namespace IxtaVik
{
	public enum TzPostingState
	{
		Transfered
	}
}
