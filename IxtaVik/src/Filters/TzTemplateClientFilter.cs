namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateClient)]
	public enum TzTemplateClientFilter
	{
		[TzField("TemplateClientID", TzFieldType.Guid)]
		TemplateClientID,
		[TzField("ID", TzFieldType.String)]
		ID,
		[TzField("Code", TzFieldType.String)]
		Code,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		[TzField("ExcludeSysTable", TzFieldType.False)]
		ExcludeSysTable,
		[TzField("Name", TzFieldType.String, 1, 255)]
		Name,
		[TzField("SetUp", TzFieldType.String)]
		SetUp
	}
}
