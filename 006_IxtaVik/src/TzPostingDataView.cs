namespace IxtaVik
{
	public enum TzPostingDataView
	{
		CostAccountNr
	}
}
