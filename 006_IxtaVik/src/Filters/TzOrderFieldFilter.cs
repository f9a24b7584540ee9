namespace IxtaVik
{
	[TzSetupTable(TzTable.OrderField)]
	public enum TzOrderFieldFilter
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
