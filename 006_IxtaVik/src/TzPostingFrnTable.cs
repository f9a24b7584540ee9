namespace IxtaVik
{
	public enum TzPostingFrnTable
	{
		BaseName
	}
}
