namespace IxtaVik
{
	public enum TzValidatedFrom
	{
		Server,
		Transaction,
		TrfManag
	}
}
