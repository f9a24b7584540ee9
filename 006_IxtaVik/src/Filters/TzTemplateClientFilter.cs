namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateClient)]
	public enum TzTemplateClientFilter
	{
		Code,
		DateFrom,
		DateUntil,
		ExcludeSysTable,
		ID,
		Name,
		SetUp,
		TemplateClientID
	}
}
