namespace IxtaVik
{
	[TzSetupTable(TzTable.DataView)]
	public enum TzDataViewFilter
	{
		ID,
		ClientFID,
		Client_FID = ClientFID,
		Dataview_Guid,
		DataViewEnumFID,
		Description,
		Empty,
		IsDefault,
		Name,
		State,
		UserFID,
		User_FID = UserFID,
		ViewName
	}
}
