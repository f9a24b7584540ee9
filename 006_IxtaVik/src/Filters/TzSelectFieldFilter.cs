namespace IxtaVik
{
	[TzSetupTable(TzTable.SelectField)]
	public enum TzSelectFieldFilter
	{
		ClientFID,
		Client_FID = ClientFID,
		Dataview_FID,
		DataViewId,
		DVEnumFID,
		Empty,
		Number,
		UserFID,
		User_FID = UserFID
	}
}
