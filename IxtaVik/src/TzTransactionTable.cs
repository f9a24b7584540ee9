namespace IxtaVik
{
	public enum TzTransactionTable
	{
		// BaseName as a table (TzDBManager.Table) is the transaction table.
		BaseName = TzTable.Transaction
	}
}
