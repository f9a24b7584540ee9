namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateClient)]
	public enum TzTemplateClientFilter
	{
		TemplateClientID,
		ID = TemplateClientID,
		Code,
		DateFrom,
		DateUntil,
		ExcludeSysTable,
		Name,
		SetUp
	}
}
