namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateRecord)]
	public enum TzTemplateRecordFilter
	{
		[TzField("TemplateRecordID", TzFieldType.Integer1m)]
		ID,
		Fkey_Template,
		Name,
		[TzField("TemplateFID", TzFieldType.Guid)]
		TemplateFID,
		TemplateGUID
	}
}
