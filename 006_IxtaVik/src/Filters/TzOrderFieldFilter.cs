namespace IxtaVik
{
	[TzSetupTable(TzTable.OrderField)]
	public enum TzOrderFieldFilter
	{
		Client_FID,
		ClientFID,
		Dataview_FID,
		DataViewId,
		DVEnumFID,
		Empty,
		Number,
		User_FID,
		UserFID
	}
}
