namespace IxtaVik
{
	[TzSetupTable(TzTable.OrderField)]
	public enum TzOrderFieldFilter
	{
		[TzField("OrderFieldID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		[TzField("dataViewID", TzFieldType.Guid)]
		DataViewId,
		[TzField("dataViewEnumFID", TzFieldType.Integer0)]
		DVEnumFID,
		[TzField("isASC", TzFieldType.True)]
		IsASC,
		[TzField("isOrdered", TzFieldType.False)]
		IsOrdered,
		[TzField("itemFID", TzFieldType.Integer0)]
		ItemFID,
		Empty,
		Number,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		User_FID = UserFID
	}
}
