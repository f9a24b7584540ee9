namespace IxtaVik
{
	[TzSetupTable(TzTable.SelectField)]
	public enum TzSelectFieldFilter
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
