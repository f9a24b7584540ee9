namespace IxtaVik
{
	[TzSetupTable(TzTable.DataView)]
	public enum TzDataViewFilter
	{
		ID,
		Client_FID,
		ClientFID,
		Dataview_Guid,
		DataViewEnumFID,
		Description,
		Empty,
		IsDefault,
		Name,
		State,
		User_FID,
		UserFID,
		ViewName
	}
}
