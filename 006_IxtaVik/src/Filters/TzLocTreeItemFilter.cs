namespace IxtaVik
{
	[TzSetupTable(TzTable.LocTreeItem)]
	public enum TzLocTreeItemFilter
	{
		date,
		Deleted,
		ID,
		InheritDesc,
		LastEdit,
		locTreeItemFID,
		locTreeItemID,
		module,
		Name,
		name = Name,
		Parent,
		parentFID,
		Predecessor,
		prevFID,
		rangeFrom,
		RangeMaxID,
		RangeMinID,
		rangeRest,
		rangeTo,
		StringID,
		version
	}
}
