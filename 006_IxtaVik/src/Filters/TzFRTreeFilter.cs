namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTree)]
	public enum TzFRTreeFilter
	{
		ID,
		ClientFID,
		ClientID,
		FRTreeType,
		Name,
		Position,
		SortIndex,
		TreeType,
		tz_ClientFID,
		tz_Number
	}
}
