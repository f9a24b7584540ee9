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
		[TzField("Position", TzFieldType.Integer0)]
		Position,
		SortIndex,
		[TzField("TreeType", TzFieldType.Integer0)]
		TreeType,
		tz_ClientFID,
		tz_Number
	}
}
