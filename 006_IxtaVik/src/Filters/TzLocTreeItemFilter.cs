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
		[TzField("locTreeItemFID", TzFieldType.Integer1m)]
		locTreeItemFID,
		[TzField("module", TzFieldType.Integer0)]
		module,
		Name,
		name = Name,
		[TzField("Parent", TzFieldType.Integer0)]
		Parent,
		[TzField("parentFID", TzFieldType.Integer1m)]
		parentFID,
		[TzField("Predecessor", TzFieldType.Integer0)]
		Predecessor,
		prevFID,
		[TzField("rangeFrom", TzFieldType.Integer0)]
		rangeFrom,
		[TzField("RangeMaxID", TzFieldType.Integer1m)]
		RangeMaxID,
		[TzField("RangeMinID", TzFieldType.Integer1m)]
		RangeMinID,
		[TzField("rangeRest", TzFieldType.Integer0)]
		rangeRest,
		[TzField("rangeTo", TzFieldType.Integer0)]
		rangeTo,
		[TzField("StringID", TzFieldType.Integer1m)]
		StringID,
		version
	}
}
