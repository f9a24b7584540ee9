namespace IxtaVik
{
	public enum TzPostingStock
	{
		Valid
	}
}
