namespace IxtaVik
{
	[TzSetupTable(TzTable.FRGroupItem)]
	public enum TzFRGroupItemFilter
	{
		PKey,
		Separator,
		TreeViewPKey,
		tz_FKTreeView
	}
}
