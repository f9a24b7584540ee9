namespace IxtaVik
{
	public enum TzClientTable
	{
		// BaseName as a table (TzDBManager.Table) is the client's settings (IsDefault).
		BaseName = TzTable.IsDefault
	}
}
