namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTree)]
	public enum TzFRTreeFilter
	{
		ClientFID,
		ClientID,
		FRTreeType,
		ID,
		Name,
		Position,
		SortIndex,
		TreeType,
		tz_ClientFID,
		tz_Number
	}
}
