namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateRecord)]
	public enum TzTemplateRecordFilter
	{
		Fkey_Template,
		Name,
		TemplateFID,
		TemplateGUID
	}
}
