namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateRecord)]
	public enum TzTemplateRecordFilter
	{
		Fkey_Template,
		Name,
		[TzField("TemplateFID", TzFieldType.Guid)]
		TemplateFID,
		TemplateGUID
	}
}
