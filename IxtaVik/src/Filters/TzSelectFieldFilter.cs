namespace IxtaVik
{
	[TzSetupTable(TzTable.SelectField)]
	public enum TzSelectFieldFilter
	{
		[TzField("SelectFieldID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		[TzField("dataViewID", TzFieldType.Guid)]
		DataViewId,
		[TzField("dataViewEnumFID", TzFieldType.Integer0)]
		DVEnumFID,
		[TzField("fieldOrder", TzFieldType.Integer1m)]
		FieldOrder,
		[TzField("isVisible", TzFieldType.False)]
		IsVisible,
		[TzField("itemFID", TzFieldType.Integer0)]
		ItemFID,
		Empty,
		Number,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		User_FID = UserFID
	}
}
