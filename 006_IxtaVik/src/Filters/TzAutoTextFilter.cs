namespace IxtaVik
{
	[TzSetupTable(TzTable.AutoText)]
	public enum TzAutoTextFilter
	{
		[TzField("AutoTextID", TzFieldType.Integer1m)]
		ID,
		ClientFID,
		ClientGUID,
		GUID
	}
}
