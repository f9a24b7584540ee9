namespace IxtaVik
{
	[TzSetupTable(TzTable.DataView)]
	public enum TzDataViewFilter
	{
		Client_FID,
		ClientFID,
		Dataview_Guid,
		DataViewEnumFID,
		Description,
		Empty,
		ID,
		IsDefault,
		Name,
		State,
		User_FID,
		UserFID,
		ViewName
	}
}
