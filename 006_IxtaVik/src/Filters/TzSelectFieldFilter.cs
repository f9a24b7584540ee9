namespace IxtaVik
{
	[TzSetupTable(TzTable.SelectField)]
	public enum TzSelectFieldFilter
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
