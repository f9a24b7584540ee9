namespace IxtaVik
{
	[TzSetupTable(TzTable.FRGroupItem)]
	public enum TzFRGroupItemFilter
	{
		[TzField("PKey", TzFieldType.Integer1m)]
		PKey,
		Separator,
		TreeViewPKey,
		[TzField("tz_FKTreeView", TzFieldType.Integer0)]
		tz_FKTreeView
	}
}
