namespace IxtaVik
{
	[TzSetupTable(TzTable.DataView)]
	public enum TzDataViewFilter
	{
		[TzField("ID", TzFieldType.Guid)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client_FID = ClientFID,
		Dataview_Guid,
		[TzField("DataViewEnumFID", TzFieldType.Integer1m)]
		DataViewEnumFID,
		Description,
		Empty,
		IsDefault,
		Name,
		[TzField("State", TzFieldType.Integer0)]
		State,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		User_FID = UserFID,
		ViewName
	}
}
