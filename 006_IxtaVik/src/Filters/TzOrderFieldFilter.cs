namespace IxtaVik
{
	[TzSetupTable(TzTable.OrderField)]
	public enum TzOrderFieldFilter
	{
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		DataViewId,
		DVEnumFID,
		Empty,
		Number,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		User_FID = UserFID
	}
}
