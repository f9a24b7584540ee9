namespace IxtaVik
{
	[TzSetupTable(TzTable.FRGroupItem)]
	public enum TzFRGroupItemFilter
	{
		PKey,
		Separator,
		TreeViewPKey,
		[TzField("tz_FKTreeView", TzFieldType.Integer0)]
		tz_FKTreeView
	}
}
