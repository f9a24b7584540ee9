namespace IxtaVik
{
	public enum TzTransactionTable
	{
		BaseName
	}
}
