namespace IxtaVik
{
	[TzSetupTable(TzTable.DataView)]
	public enum TzDataViewFilter
	{
		[TzField("dataViewID", TzFieldType.Guid)]
		ID,
		Empty = ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_Guid,
		[TzField("DataViewEnumFID", TzFieldType.Integer1m)]
		DataViewEnumFID,
		[TzField("comment", TzFieldType.String)]
		Comment,
		Description,
		[TzField("isDefault", TzFieldType.False)]
		IsDefault,
		[TzField("name", TzFieldType.String)]
		Name,
		[TzField("State", TzFieldType.Integer0)]
		State,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		User_FID = UserFID,
		[TzField("topValue", TzFieldType.Integer0)]
		TopValue,
		[TzField("useImmediate", TzFieldType.False)]
		UseImmediate,
		ViewName
	}
}
