namespace IxtaVik
{
	[TzSetupTable(TzTable.DBInfo)]
	public enum TzDBInfoFilter
	{
		dbVersion
	}
}
