namespace IxtaVik
{
	[TzSetupTable(TzTable.LocTreeItem)]
	public enum TzLocTreeItemFilter
	{
		locTreeItemID,
		ID = locTreeItemID,
		date,
		Deleted,
		InheritDesc,
		LastEdit,
		locTreeItemFID,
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
