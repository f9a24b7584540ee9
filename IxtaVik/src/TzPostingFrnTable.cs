namespace IxtaVik
{
	public enum TzPostingFrnTable
	{
		// BaseName as a table (TzDBManager.Table) is the posting table.
		BaseName = TzTable.Posting
	}
}
