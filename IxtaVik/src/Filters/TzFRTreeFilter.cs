namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTree)]
	public enum TzFRTreeFilter
	{
		[TzField("ID", TzFieldType.Integer1m)]
		ID,
		// The client of the tree (SaveFRTree writes it as ClientID, GetFRTree reads it as ClientFID).
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ClientID = ClientFID,
		tz_ClientFID = ClientFID,
		FRTreeType,
		Name,
		[TzField("Position", TzFieldType.Integer0)]
		Position,
		SortIndex,
		[TzField("TreeType", TzFieldType.Integer0)]
		TreeType,
		tz_Number
	}
}
