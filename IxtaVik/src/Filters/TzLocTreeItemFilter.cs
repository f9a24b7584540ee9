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
		// The wizard and GetLocTreeItem (TzNetClient.MobileDevicesAndCertificates.cs) name the columns NewLocTreeItem writes
		// otherwise: parentFID, prevFID, rangeFrom, rangeTo, and rangeRest for the string (-1: a group).
		[TzField("Parent", TzFieldType.Integer0)]
		Parent,
		parentFID = Parent,
		[TzField("Predecessor", TzFieldType.Integer0)]
		Predecessor,
		prevFID = Predecessor,
		[TzField("RangeMaxID", TzFieldType.Integer1m)]
		RangeMaxID,
		rangeTo = RangeMaxID,
		[TzField("RangeMinID", TzFieldType.Integer1m)]
		RangeMinID,
		rangeFrom = RangeMinID,
		[TzField("StringID", TzFieldType.Integer1m)]
		StringID,
		rangeRest = StringID,
		version
	}
}
