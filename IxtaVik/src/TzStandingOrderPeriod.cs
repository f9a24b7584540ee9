namespace IxtaVik
{
	public enum TzStandingOrderPeriod
	{
		Half_yearly,
		Monthly,
		Quarterly,
		Weekly,
		Yearly
	}
}
